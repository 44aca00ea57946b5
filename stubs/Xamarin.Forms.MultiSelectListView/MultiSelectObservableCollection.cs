// Stands in for Xamarin.Forms.MultiSelectListView.MultiSelectObservableCollection<T>: items wrapped with a selection flag.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.MultiSelectListView
{
    public class MultiSelectObservableCollection<T> : ObservableCollection<SelectableItem<T>>
    {
        public MultiSelectObservableCollection()
        {
        }

        public MultiSelectObservableCollection(IEnumerable<T> items)
        {
            foreach (var item in items)
                Add(item, false);
        }

        public void Add(T item, bool selected)
        {
            Add(new SelectableItem<T>(item, selected));
        }
    }
}

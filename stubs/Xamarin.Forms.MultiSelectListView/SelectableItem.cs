// Stands in for the selectable item of Xamarin.Forms.MultiSelectListView: an item (Data) with its IsSelected flag.
using System.ComponentModel;

namespace Xamarin.Forms.MultiSelectListView
{
    public interface ISelectableItem
    {
        bool IsSelected { get; set; }

        object Data { get; }
    }

    public class SelectableItem<T> : ISelectableItem, INotifyPropertyChanged
    {
        bool isSelected;

        public SelectableItem(T data, bool isSelected)
        {
            Data = data;
            this.isSelected = isSelected;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public T Data { get; }

        object ISelectableItem.Data => Data;

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected == value)
                    return;
                isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }
    }
}

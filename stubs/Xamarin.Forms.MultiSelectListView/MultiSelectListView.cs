// Stands in for Xamarin.Forms.MultiSelectListView.MultiSelectListView: a ListView whose tapped rows are added to or removed
// from SelectedItems (one at a time with SelectionMode SingleSelect); a selectable item's IsSelected follows.
using System.Collections.ObjectModel;
using System.Linq;

namespace Xamarin.Forms.MultiSelectListView
{
    public enum MultiSelectMode
    {
        MultiSelect,
        SingleSelect
    }

    public class MultiSelectListView : ListView
    {
        public static readonly BindableProperty SelectableCellProperty =
            BindableProperty.Create(nameof(SelectableCell), typeof(SelectableCell), typeof(MultiSelectListView));

        public static new readonly BindableProperty SelectionModeProperty =
            BindableProperty.Create(nameof(SelectionMode), typeof(MultiSelectMode), typeof(MultiSelectListView), MultiSelectMode.MultiSelect);

        public static readonly BindableProperty RefreshingBackgroundColorProperty =
            BindableProperty.Create(nameof(RefreshingBackgroundColor), typeof(Color), typeof(MultiSelectListView), Color.Default);

        public static readonly BindableProperty RefreshingColorProperty =
            BindableProperty.Create(nameof(RefreshingColor), typeof(Color), typeof(MultiSelectListView), Color.Default);

        public MultiSelectListView()
        {
            ItemTapped += OnItemTapped;
        }

        public ObservableCollection<object> SelectedItems { get; } = new ObservableCollection<object>();

        public SelectableCell SelectableCell
        {
            get => (SelectableCell)GetValue(SelectableCellProperty);
            set => SetValue(SelectableCellProperty, value);
        }

        public new MultiSelectMode SelectionMode
        {
            get => (MultiSelectMode)GetValue(SelectionModeProperty);
            set => SetValue(SelectionModeProperty, value);
        }

        public Color RefreshingBackgroundColor
        {
            get => (Color)GetValue(RefreshingBackgroundColorProperty);
            set => SetValue(RefreshingBackgroundColorProperty, value);
        }

        public Color RefreshingColor
        {
            get => (Color)GetValue(RefreshingColorProperty);
            set => SetValue(RefreshingColorProperty, value);
        }

        void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            var item = e.Item;
            if (item == null)
                return;
            var selected = !SelectedItems.Contains(item);
            if (selected && SelectionMode == MultiSelectMode.SingleSelect)
            {
                foreach (var other in SelectedItems.ToList())
                    Select(other, false);
            }
            Select(item, selected);
        }

        void Select(object item, bool selected)
        {
            if (selected)
                SelectedItems.Add(item);
            else
                SelectedItems.Remove(item);
            if (item is ISelectableItem selectableItem)
                selectableItem.IsSelected = selected;
        }
    }
}

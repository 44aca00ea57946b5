// Stands in for Xamarin.Forms.MultiSelectListView.SelectableCell: a row showing DataView, with CheckView shown while the
// row's item is selected. A selectable item's Data is the DataView's binding context.
using System.ComponentModel;

namespace Xamarin.Forms.MultiSelectListView
{
    public class SelectableCell : ViewCell
    {
        public static readonly BindableProperty DataViewProperty =
            BindableProperty.Create(nameof(DataView), typeof(View), typeof(SelectableCell), propertyChanged: OnViewChanged);

        public static readonly BindableProperty CheckViewProperty =
            BindableProperty.Create(nameof(CheckView), typeof(View), typeof(SelectableCell), propertyChanged: OnViewChanged);

        readonly Grid grid = new Grid();
        INotifyPropertyChanged selectableItem;

        public SelectableCell()
        {
            View = grid;
        }

        public View DataView
        {
            get => (View)GetValue(DataViewProperty);
            set => SetValue(DataViewProperty, value);
        }

        public View CheckView
        {
            get => (View)GetValue(CheckViewProperty);
            set => SetValue(CheckViewProperty, value);
        }

        static void OnViewChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var cell = (SelectableCell)bindable;
            cell.grid.Children.Clear();
            if (cell.DataView != null)
                cell.grid.Children.Add(cell.DataView);
            if (cell.CheckView != null)
            {
                if (!cell.CheckView.IsSet(View.HorizontalOptionsProperty))
                    cell.CheckView.HorizontalOptions = LayoutOptions.End;
                cell.grid.Children.Add(cell.CheckView);
            }
            cell.Update();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (selectableItem != null)
                selectableItem.PropertyChanged -= OnItemPropertyChanged;
            selectableItem = BindingContext as INotifyPropertyChanged;
            if (selectableItem != null)
                selectableItem.PropertyChanged += OnItemPropertyChanged;
            Update();
        }

        void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e) => Update();

        void Update()
        {
            var item = BindingContext as ISelectableItem;
            if (DataView != null)
                DataView.BindingContext = item != null ? item.Data : BindingContext;
            if (CheckView != null)
                CheckView.IsVisible = item != null && item.IsSelected;
        }
    }
}

// Stands in for Xamarin.Forms.MultiSelectListView.MultiSelect: the attached Enable property that makes a tapped row of a
// ListView toggle its item's IsSelected.
namespace Xamarin.Forms.MultiSelectListView
{
    public static class MultiSelect
    {
        public static readonly BindableProperty EnableProperty =
            BindableProperty.CreateAttached("Enable", typeof(bool), typeof(MultiSelect), false, propertyChanged: OnEnableChanged);

        public static bool GetEnable(BindableObject view) => (bool)view.GetValue(EnableProperty);

        public static void SetEnable(BindableObject view, bool value) => view.SetValue(EnableProperty, value);

        static void OnEnableChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is ListView listView))
                return;
            listView.ItemTapped -= OnItemTapped;
            if ((bool)newValue)
                listView.ItemTapped += OnItemTapped;
        }

        static void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item is ISelectableItem item)
                item.IsSelected = !item.IsSelected;
        }
    }
}

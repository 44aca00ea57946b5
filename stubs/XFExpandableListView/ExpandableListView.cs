// Stands in for XFExpandableListView.Controls.ExpandableListView: a grouped ListView whose group headers are made from
// GroupTemplate (a view, such as an ExpandableGroupView).
using Xamarin.Forms;

namespace XFExpandableListView.Controls
{
    public class ExpandableListView : ListView
    {
        public static readonly BindableProperty GroupTemplateProperty =
            BindableProperty.Create(nameof(GroupTemplate), typeof(DataTemplate), typeof(ExpandableListView), propertyChanged: OnGroupTemplateChanged);

        public DataTemplate GroupTemplate
        {
            get => (DataTemplate)GetValue(GroupTemplateProperty);
            set => SetValue(GroupTemplateProperty, value);
        }

        static void OnGroupTemplateChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var listView = (ExpandableListView)bindable;
            var template = (DataTemplate)newValue;
            listView.IsGroupingEnabled = template != null;
            listView.GroupHeaderTemplate = template == null ? null : new DataTemplate(() => new ViewCell { View = (View)template.CreateContent() });
        }
    }
}

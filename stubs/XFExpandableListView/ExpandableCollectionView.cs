// Stands in for XFExpandableListView.Controls.ExpandableCollectionView: a grouped CollectionView over AllGroups that shows
// each collapsed group as its empty NewInstance(); tapping a group header toggles the group's IsExpanded and then runs
// GroupHeaderCommand with the group.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using XFExpandableListView.Abstractions;
using XFExpandableListView.Cells;

namespace XFExpandableListView.Controls
{
    public class ExpandableCollectionView : CollectionView
    {
        public static readonly BindableProperty AllGroupsProperty =
            BindableProperty.Create(nameof(AllGroups), typeof(IEnumerable), typeof(ExpandableCollectionView), propertyChanged: OnAllGroupsChanged);

        public static readonly BindableProperty GroupHeaderCommandProperty =
            BindableProperty.Create(nameof(GroupHeaderCommand), typeof(ICommand), typeof(ExpandableCollectionView));

        readonly ObservableCollection<IExpandableGroup> shownGroups = new ObservableCollection<IExpandableGroup>();

        public ExpandableCollectionView()
        {
            IsGrouped = true;
            ItemsSource = shownGroups;
        }

        public IEnumerable AllGroups
        {
            get => (IEnumerable)GetValue(AllGroupsProperty);
            set => SetValue(AllGroupsProperty, value);
        }

        public ICommand GroupHeaderCommand
        {
            get => (ICommand)GetValue(GroupHeaderCommandProperty);
            set => SetValue(GroupHeaderCommandProperty, value);
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == GroupHeaderTemplateProperty.PropertyName && GroupHeaderTemplate != null && !(GroupHeaderTemplate is GroupHeaderDataTemplate))
                GroupHeaderTemplate = new GroupHeaderDataTemplate(GroupHeaderTemplate);
        }

        static void OnAllGroupsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (ExpandableCollectionView)bindable;
            if (oldValue is INotifyCollectionChanged oldGroups)
                oldGroups.CollectionChanged -= view.OnAllGroupsCollectionChanged;
            if (newValue is INotifyCollectionChanged newGroups)
                newGroups.CollectionChanged += view.OnAllGroupsCollectionChanged;
            view.ShowGroups();
        }

        void OnAllGroupsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => ShowGroups();

        void ShowGroups()
        {
            shownGroups.Clear();
            if (AllGroups == null)
                return;
            foreach (var group in AllGroups.OfType<IExpandableGroup>())
                shownGroups.Add(Shown(group));
        }

        static IExpandableGroup Shown(IExpandableGroup group) => group.IsExpanded ? group : group.NewInstance();

        internal void ToggleGroup(object shownGroup)
        {
            if (!(shownGroup is IExpandableGroup shown) || AllGroups == null)
                return;
            var group = AllGroups.OfType<IExpandableGroup>().FirstOrDefault(g => g.Id == shown.Id);
            if (group == null)
                return;
            group.IsExpanded = !group.IsExpanded;
            var index = shownGroups.IndexOf(shown);
            if (index >= 0)
                shownGroups[index] = Shown(group);
            if (GroupHeaderCommand != null && GroupHeaderCommand.CanExecute(group))
                GroupHeaderCommand.Execute(group);
        }

        class GroupHeaderDataTemplate : DataTemplate
        {
            public GroupHeaderDataTemplate(DataTemplate template) : base(() =>
            {
                var content = template.CreateContent();
                (content as ExpandableGroupView)?.MarkAsGroupHeader();
                return content;
            })
            {
            }
        }
    }
}

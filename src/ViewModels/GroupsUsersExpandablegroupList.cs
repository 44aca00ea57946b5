/*
 * A bulk-updatable observable collection of expandable user groups for binding.
 */
using MvvmHelpers;

namespace zenvevan.ViewModels
{
    public class GroupsUsersExpandableGroupList : ObservableRangeCollection<GroupsUsersExpandableGroup>
    {
        public GroupsUsersExpandableGroupList() {}
    }
}

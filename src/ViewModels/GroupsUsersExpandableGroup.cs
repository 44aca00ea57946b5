/*
 * Wraps a GroupsUsers item as an expandable list group of UserAssignedBaseViewModel rows, giving
 * each new group a fresh Guid id.
 */
using zenvevan.Models;
using System;
using XFExpandableListView.Abstractions;
using XFExpandableListView.Models;

namespace zenvevan.ViewModels
{
    public class GroupsUsersExpandableGroup : ExpandableGroup<UserAssignedBaseViewModel>
    {
        public GroupsUsers GroupsUsers { get; }

        public GroupsUsersExpandableGroup(GroupsUsers groupsUsers, bool isExpanded = false) : base(Guid.NewGuid())
        {
            GroupsUsers = groupsUsers;
            IsExpanded = isExpanded;
        }

        /// <summary>
        /// The copy keeps the data, the expanded state and the id, so it stands for the same group.
        /// </summary>
        public override IExpandableGroup NewInstance()
        {
            return new GroupsUsersExpandableGroup(GroupsUsers, IsExpanded)
            {
                Id = Id,
            };
        }
    }
}

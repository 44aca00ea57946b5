/*
 * Holds a list of user groups and an edit flag for a view to bind to. Visible flips the
 * GroupVisible flag of the group whose IdGroup matches the given id.
 */
using System.Collections.Generic;
using zenvevan.Models;
using Xamarin.Forms;
namespace zenvevan.ViewModels
{
    public class GroupsUsersViewModel : Base.ViewModelBase
    {
        bool canEdit = default(bool);
        List<GroupsUsers> groupsUsers;

        public bool CanEdit
        {
            get => canEdit;
            set
            {
                if (canEdit == value)
                {
                    return;
                }

                canEdit = value;
                OnPropertyChanged("CanEdit");
                RaisePropertyChanged(() => CanEdit);
            }
        }

        public List<GroupsUsers> GroupUsers
        {
            get => groupsUsers;
            set
            {
                if (Equals(GroupUsers, value))
                {
                    return;
                }

                groupsUsers = value;
                RaisePropertyChanged(() => GroupUsers);
                OnPropertyChanged("GroupUsers");
            }
        }

        /// <summary>
        /// GroupUsers must be set first. Find returns null when no group has the id, and the next
        /// line then throws; with duplicate ids only the first match is toggled.
        /// </summary>
        public void Visible(int id)
        {
            var visible = GroupUsers.Find(x => x.IdGroup == id);
            visible.GroupVisible = !visible.GroupVisible;
        }
    }
}

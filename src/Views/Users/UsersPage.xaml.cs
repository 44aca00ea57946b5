/*
 * Builds a tabbed page for viewing or editing the users assigned to a planned task. The
 * constructor stores the assigned users, group ids, task id and flags, then starts LoadUsers.
 * LoadUsers fetches the client's users from the API, drops the ones already assigned, and rebuilds
 * the tabs. With editing allowed it shows three tabs: assigned users, remaining users, and the
 * client's groups minus those in IdGroups; otherwise it shows one read-only tab of assigned users.
 */
using zenvevan.Core.ApiServices;
using zenvevan.Resources;
using zenvevan.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zenvevan.Views.Users
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UsersPage : TabbedPage
    {
        private int idPlannedTask;
        private bool canEditUsers;
        private bool isPlannedTask;
        private List<UserAssignedBaseViewModel> users;
        private HashSet<int> idGroups;

        #region Getter Y Setter
        private int IdPlannedTask
        {
            get => idPlannedTask;
            set
            {
                if (idPlannedTask == value)
                {
                    return;
                }

                idPlannedTask = value;
                OnPropertyChanged();
            }
        }

        private bool CanEditUsers
        {
            get => canEditUsers;
            set
            {
                if (canEditUsers == value)
                {
                    return;
                }

                canEditUsers = value;
                OnPropertyChanged();
            }
        }

        private bool IsPlannedTask
        {
            get => isPlannedTask;
            set
            {
                if (isPlannedTask == value)
                {
                    return;
                }

                isPlannedTask = value;
                OnPropertyChanged();
            }
        }

        private List<UserAssignedBaseViewModel> Users
        {
            get => users;
            set
            {
                // Equals on lists compares references, so assigning a different list with the same
                // contents still raises the notification.
                if (Equals(users, value))
                {
                    return;
                }

                users = value;
                OnPropertyChanged();
            }
        }
        private HashSet<int> IdGroups
        {
            get => idGroups;
            set
            {
                if (Equals(idGroups, value))
                {
                    return;
                }

                idGroups = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region Constructors
        public UsersPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A null users list makes the Users.Select call in LoadUsers throw, and a null idGroups
        /// fails only in edit mode, when IdGroups.Contains runs.
        /// </summary>
        public UsersPage(List<UserAssignedBaseViewModel> users, HashSet<int> idGroups, int idPlannedTask, bool canEditUsers, bool isPlannedTask = false)
        {
            InitializeComponent();
            // These empty collections are replaced at once by the arguments below, which are
            // stored by reference.
            Users = new List<UserAssignedBaseViewModel>();
            IdGroups = new HashSet<int>();
            Users = users;
            IdGroups = idGroups;
            IdPlannedTask = idPlannedTask;
            IsPlannedTask = isPlannedTask;
            CanEditUsers = canEditUsers;

            LoadUsers();
        }
        #endregion

        #region Load Users
        /// <summary>
        /// The constructor does not wait for this method, so the tabs appear only after the
        /// client's users, and in edit mode also the groups, have been fetched.
        /// </summary>
        public async void LoadUsers()
        {
            ClientServices clientServices = new ClientServices();
            List<UserAssignedBaseViewModel> usersClient = await clientServices.GetUsersByClientAsync(false);
            // The set gives fast id lookups. For example, with assigned ids {3, 7} and client
            // users 3, 5 and 7, only user 5 reaches the second tab.
            HashSet<int> usersId = new HashSet<int>(Users.Select(u => u.Id));
            //quitamos a los usuarios que ya estan asignados    
            usersClient.RemoveAll(c => usersId.Contains(c.Id));

            // Clearing first means a second call replaces the tabs instead of adding to them.
            Children.Clear();
            if (CanEditUsers)
            {
                UsersAssigned1Page assignedUsers = new UsersAssigned1Page(Users, IdPlannedTask, CanEditUsers, IsPlannedTask);
                assignedUsers.Title = $"| {AppResources.AssignedUsers} |";
                UsersAssigned2Page unAssignedUsers = new UsersAssigned2Page(usersClient, IdPlannedTask, CanEditUsers, IsPlannedTask);
                unAssignedUsers.Title = $"| {AppResources.Users} |";
                // Groups are fetched only on the edit path, and a group is hidden when its IdGroup
                // is already in IdGroups.
                List<Models.GroupsUsers> groupsClient = await clientServices.GetUserGroupsByClient();
                groupsClient.RemoveAll(g => IdGroups.Contains(g.IdGroup));
                UsersGroups3Page groups = new UsersGroups3Page(IdPlannedTask, groupsClient, CanEditUsers, IsPlannedTask);
                groups.Title = $"| {AppResources.Groups} |";
                Children.Add(assignedUsers);
                Children.Add(unAssignedUsers);
                Children.Add(groups);
                // The assigned-users tab opens first.
                CurrentPage = assignedUsers;
            }
            else
            {
                // This path shows only the assigned users, even though the client's users were
                // already fetched and filtered above.
                UsersAssignedViewPage assignedUsers = new UsersAssignedViewPage(Users);
                assignedUsers.Title = AppResources.AssignedUsers;
                Children.Add(assignedUsers);
                CurrentPage = assignedUsers;
            }
        }
        #endregion
    }
}

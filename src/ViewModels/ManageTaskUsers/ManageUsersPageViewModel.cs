/*
 * Backs a page for assigning users and user groups to one task, through planned-task calls when
 * PlanStatus is Inactive and live-task calls otherwise, with client users and groups from
 * ClientServices. Init and the refresh command call Load, which fetches the task, client users and
 * client groups together and rebuilds four lists: assigned and unassigned users, assigned and
 * unassigned groups. The add and remove commands call the service, reload the lists and report
 * through ShowResult, while AsyncCommand routes thrown exceptions to OnException. SelectedMenu
 * decides which one of the four lists is visible.
 */
using MvvmHelpers.Commands;
using zenvevan.Core.ApiServices;
using zenvevan.Core.Helpers;
using zenvevan.ViewModels.Base;
using zenvevan.Views.ManageTaskUsers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.MultiSelectListView;
using Essentials = Xamarin.Essentials;
using zenvevan.Models;
using zenvevan.Resources;
using System.Collections.Specialized;

namespace zenvevan.ViewModels.ManageTaskUsers
{
    public class ManageUsersPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Both service clients are created in the constructor; TaskServices serves both the
        /// planned-task and the live-task calls.
        /// </summary>
        private readonly TaskServices taskServices;
        private readonly ClientServices clientServices;

        /// <summary>
        /// Identifies the task in every service call; fixed at construction, so one instance always
        /// manages the same task.
        /// </summary>
        private readonly int idTask;

        /// <summary>
        /// Text for the success banner; it shows only while IsSuccessVisible is true.
        /// </summary>
        private string successMessage;
        public string SuccessMessage
        {
            get => successMessage;
            set
            {
                if (string.Equals(successMessage, value, StringComparison.Ordinal))
                    return;
                successMessage = value;
                OnPropertyChanged(nameof(SuccessMessage));
                RaisePropertyChanged(() => SuccessMessage);
            }
        }

        private UserMenu selectedMenu;
        public UserMenu SelectedMenu
        {
            get => selectedMenu;
            set
            {
                if (selectedMenu == value)
                    return;
                selectedMenu = value;
                OnPropertyChanged(nameof(SelectedMenu));
                RaisePropertyChanged(() => SelectedMenu);
                // Runs after the notifications so the four list-visibility flags follow the new
                // selection; assigning the current value skips both.
                ToggleDataVisibility();
            }
        }

        /// <summary>
        /// The four list-visibility flags are set together by ToggleDataVisibility so that only the
        /// list for SelectedMenu shows.
        /// </summary>
        private bool groupsIsVisible;
        public bool GroupsIsVisible
        {
            get => groupsIsVisible;
            set
            {
                if (groupsIsVisible == value)
                    return;
                groupsIsVisible = value;
                OnPropertyChanged(nameof(GroupsIsVisible));
                RaisePropertyChanged(() => GroupsIsVisible);
            }
        }

        private bool unassignedGroupsIsVisible;
        public bool UnassignedGroupsIsVisible
        {
            get => unassignedGroupsIsVisible;
            set
            {
                if (unassignedGroupsIsVisible == value)
                    return;
                unassignedGroupsIsVisible = value;
                OnPropertyChanged(nameof(UnassignedGroupsIsVisible));
                RaisePropertyChanged(() => UnassignedGroupsIsVisible);
            }
        }

        /// <summary>
        /// Set to true by ShowResult, OnException and the empty-selection paths; nothing in this
        /// class sets it back to false, and IsSuccessVisible below behaves the same way.
        /// </summary>
        private bool isErrorVisible;
        public bool IsErrorVisible
        {
            get => isErrorVisible;
            set
            {
                if (isErrorVisible == value)
                    return;
                isErrorVisible = value;
                OnPropertyChanged(nameof(IsErrorVisible));
                RaisePropertyChanged(() => IsErrorVisible);
            }
        }
        private bool isSuccessVisible;
        public bool IsSuccessVisible
        {
            get => isSuccessVisible;
            set
            {
                if (isSuccessVisible == value)
                    return;
                isSuccessVisible = value;
                OnPropertyChanged(nameof(IsSuccessVisible));
                RaisePropertyChanged(() => IsSuccessVisible);
            }
        }
        private bool assignedUserIsVisible;
        public bool AssignedUserIsVisible
        {
            get => assignedUserIsVisible;
            set
            {
                if (assignedUserIsVisible == value)
                    return;
                assignedUserIsVisible = value;
                OnPropertyChanged(nameof(AssignedUserIsVisible));
                RaisePropertyChanged(() => AssignedUserIsVisible);
            }
        }
        private bool unassignedUserIsVisible;
        public bool UnassignedUserIsVisible
        {
            get => unassignedUserIsVisible;
            set
            {
                if (unassignedUserIsVisible == value)
                    return;
                unassignedUserIsVisible = value;
                OnPropertyChanged(nameof(UnassignedUserIsVisible));
                RaisePropertyChanged(() => UnassignedUserIsVisible);
            }
        }

        private string taskName;
        public string TaskName
        {
            get => taskName;
            set
            {
                if (string.Equals(taskName, value, StringComparison.Ordinal))
                    return;
                taskName = value;
                OnPropertyChanged(nameof(TaskName));
                RaisePropertyChanged(() => TaskName);
            }
        }
        /// <summary>
        /// This class only clears the four IsRefreshing flags, in ExecuteRefreshCommand and
        /// OnException.
        /// </summary>
        private bool isRefreshingAssignedUser;
        public bool IsRefreshingAssignedUser
        {
            get => isRefreshingAssignedUser;
            set
            {
                if (isRefreshingAssignedUser == value)
                    return;

                isRefreshingAssignedUser = value;
                OnPropertyChanged(nameof(IsRefreshingAssignedUser));
                RaisePropertyChanged(() => IsRefreshingAssignedUser);
            }
        }

        private bool isRefreshingUnassignedUser;
        public bool IsRefreshingUnassignedUser
        {
            get => isRefreshingUnassignedUser;
            set
            {
                if (isRefreshingUnassignedUser == value)
                    return;

                isRefreshingUnassignedUser = value;
                OnPropertyChanged(nameof(IsRefreshingUnassignedUser));
                RaisePropertyChanged(() => IsRefreshingUnassignedUser);
            }
        }

        private bool isRefreshingUnassignedGroups;
        public bool IsRefreshingUnassignedGroups
        {
            get => isRefreshingUnassignedGroups;
            set
            {
                if (isRefreshingUnassignedGroups == value)
                    return;

                isRefreshingUnassignedGroups = value;
                OnPropertyChanged(nameof(IsRefreshingUnassignedGroups));
                RaisePropertyChanged(() => IsRefreshingUnassignedGroups);
            }
        }

        private bool isRefreshingAssignedGroups;
        public bool IsRefreshingAssignedGroups
        {
            get => isRefreshingAssignedGroups;
            set
            {
                if (isRefreshingAssignedGroups == value)
                    return;

                isRefreshingAssignedGroups = value;
                OnPropertyChanged(nameof(IsRefreshingAssignedGroups));
                RaisePropertyChanged(() => IsRefreshingAssignedGroups);
            }
        }

        /// <summary>
        /// Inactive selects the planned-task calls and any other value the live-task calls. Those
        /// branches read the field, so changing PlanStatus after construction changes which calls
        /// later commands and Load make.
        /// </summary>
        private PlanStatus planStatus;
        public PlanStatus PlanStatus
        {
            get => planStatus;
            set
            {
                if (planStatus == value)
                    return;
                planStatus = value;
                OnPropertyChanged(nameof(PlanStatus));
                RaisePropertyChanged(() => PlanStatus);
            }
        }

        /// <summary>
        /// Users currently on the task, wrapped for multi-selection; ExecuteRemoveUsersCommand
        /// reads the ticked items and AddUsers the whole list. Load replaces the whole collection
        /// rather than editing it.
        /// </summary>
        private MultiSelectObservableCollection<UserAssignedBaseViewModel> userAssigned;

        public MultiSelectObservableCollection<UserAssignedBaseViewModel> UserAssigned
        {
            get
            {
                return userAssigned;
            }
            set
            {
                if (Equals(userAssigned, value))
                    return;

                userAssigned = value;
                OnPropertyChanged(nameof(UserAssigned));
                RaisePropertyChanged(() => UserAssigned);
            }
        }

        /// <summary>
        /// Active client users not on the task; ExecuteAddUsersCommand sends the ticked ones.
        /// </summary>
        private MultiSelectObservableCollection<UserAssignedBaseViewModel> userUnassigned;

        public MultiSelectObservableCollection<UserAssignedBaseViewModel> UserUnassigned
        {
            get
            {
                return userUnassigned;
            }
            set
            {
                if (Equals(userUnassigned, value))
                    return;

                userUnassigned = value;
                OnPropertyChanged(nameof(UserUnassigned));
                RaisePropertyChanged(() => UserUnassigned);
            }
        }

        /// <summary>
        /// Groups whose id is in the task's group list, rebuilt by Load; the group commands receive
        /// an entry of this list or of UnassignedGroups as their parameter.
        /// </summary>
        private GroupsUsersExpandableGroupList groups;

        public GroupsUsersExpandableGroupList Groups
        {
            get
            {
                return groups;
            }
            set
            {
                if (Equals(groups, value))
                    return;

                groups = value;
                OnPropertyChanged(nameof(Groups));
                RaisePropertyChanged(() => Groups);
            }
        }

        /// <summary>
        /// Client groups not on the task that have users, filtered by Load according to PlanStatus.
        /// </summary>
        private GroupsUsersExpandableGroupList unassignedGroups;

        public GroupsUsersExpandableGroupList UnassignedGroups
        {
            get
            {
                return unassignedGroups;
            }
            set
            {
                if (Equals(unassignedGroups, value))
                    return;

                unassignedGroups = value;
                OnPropertyChanged(nameof(UnassignedGroups));
                RaisePropertyChanged(() => UnassignedGroups);
            }
        }

        public ICommand RefreshCommand { get; }
        public ICommand RemoveUsersCommand { get; }
        public ICommand AddUsersCommand { get; }
        public Xamarin.Forms.Command<GroupsUsersExpandableGroup> ToggleCommand { get; }
        public ICommand AddGroupCommand { get; }
        public ICommand RemoveGroupCommand { get; }

        /// <summary>
        /// Only builds state and commands; nothing is fetched until Init is awaited, so the list
        /// properties stay null until then.
        /// </summary>
        public ManageUsersPageViewModel(string taskName, PlanStatus planStatus, int idTask)
        {
            this.idTask = idTask;
            PlanStatus = planStatus;
            TaskName = taskName;
            taskServices = new TaskServices();
            clientServices = new ClientServices();

            RemoveUsersCommand = new AsyncCommand(ExecuteRemoveUsersCommand, onException: OnException);
            AddUsersCommand = new AsyncCommand(ExecuteAddUsersCommand, onException: OnException);
            // Flips GroupVisible on the group's model to expand or collapse it; no service call is
            // made.
            ToggleCommand = new Xamarin.Forms.Command<GroupsUsersExpandableGroup>
                    (groupsUsersExpandableGroup =>
                    { groupsUsersExpandableGroup.GroupsUsers.GroupVisible = !groupsUsersExpandableGroup.GroupsUsers.GroupVisible; });
            AddGroupCommand = new AsyncCommand<GroupsUsersExpandableGroup>(ExecuteAddGroupCommand, onException: OnException);
            // A failing remove-group call is routed to OnException, which clears IsBusy and shows
            // the error banner.
            RemoveGroupCommand = new AsyncCommand<GroupsUsersExpandableGroup>(ExecuteRemoveGroupCommand, onException: OnException);
            RefreshCommand = new AsyncCommand(ExecuteRefreshCommand, onException: OnException);
        }

        /// <summary>
        /// Runs for any exception thrown by an AsyncCommand handler: it clears the four refresh
        /// flags and IsBusy so no indicator stays on, then shows the service's error text when
        /// Settings flags one, else the generic message.
        /// </summary>
        private void OnException(Exception exception)
        {
            IsRefreshingAssignedUser = IsRefreshingAssignedGroups = IsRefreshingUnassignedGroups = IsRefreshingUnassignedUser = IsBusy = false;
            // The trim calls drop every leading and trailing double quote, so a message stored as
            // "\"Not found\"" shows as Not found.
            ErrMessage = Core.Helpers.Settings.HasErrorService ? Core.Helpers.Settings.MessageErrorservice.TrimStart('\"').TrimEnd('\"') : AppResources.MessageGenericError;
            IsErrorVisible = true;
        }

        /// <summary>
        /// Turns off the pull-to-refresh indicators and shows the busy state while Load runs; if
        /// Load throws, IsBusy is cleared by OnException instead of the last line.
        /// </summary>
        private async Task ExecuteRefreshCommand()
        {
            IsRefreshingAssignedUser = IsRefreshingUnassignedUser = IsRefreshingUnassignedGroups = IsRefreshingAssignedGroups = false;
            if (Essentials.DeviceInfo.Platform == Essentials.DevicePlatform.iOS)
            {
                await Task.Delay(250);
            }

            IsBusy = true;

            await Load();

            IsBusy = false;
        }

        /// <summary>
        /// For a planned task the group itself is removed; for an active task, as adding a group
        /// adds its users, its users are removed. The lists are reloaded before the result is
        /// shown, even when removal failed.
        /// </summary>
        private async Task ExecuteRemoveGroupCommand(GroupsUsersExpandableGroup groupsUsersExpandableGroup)
        {
            IsBusy = true;
            var groupUser = groupsUsersExpandableGroup.GroupsUsers;
            // For a live task every user id in the group is sent, inactive ones included, while
            // adding a group through AddUsers sends only active users not yet assigned.
            var result = planStatus == PlanStatus.Inactive ? await taskServices.RemoveGroupPlannedTaskAsync(idTask, groupUser.IdGroup)
                : await taskServices.RemoveUsersTaskAsync(idTask, groupUser.Users.Select(u => u.Id).ToList());
            await Load();
            ShowResult(result, AppResources.groupRemovedSuccessfully);

        }

        /// <summary>
        /// Ends the busy state and shows either the given message on success or the error banner on
        /// failure, with the error text chosen as in OnException. Init passes no message because it
        /// only reports failure.
        /// </summary>
        private void ShowResult(bool result, string message = "")
        {
            IsBusy = false;
            if (result)
            {
                SuccessMessage = message;
                IsSuccessVisible = true;
            }
            else
            {
                ErrMessage = Core.Helpers.Settings.HasErrorService ? Core.Helpers.Settings.MessageErrorservice.TrimStart('\"').TrimEnd('\"') : AppResources.MessageGenericError;
                IsErrorVisible = true;
            }
        }

        /// <summary>
        /// Mirrors ExecuteRemoveGroupCommand: a planned task records the group itself, while an
        /// active task gets the group's users through AddUsers. Load runs before the result is
        /// shown, even on failure.
        /// </summary>
        private async Task ExecuteAddGroupCommand(GroupsUsersExpandableGroup groupsUsersExpandableGroup)
        {
            IsBusy = true;
            var groupUser = groupsUsersExpandableGroup.GroupsUsers;
            bool result;
            if (planStatus == PlanStatus.Inactive)
            {
                result = await taskServices.AddGroupPlannedTaskAsync(idTask, groupUser.IdGroup);
            }
            else
            {
                result = await AddUsers(groupUser);
            }
            await Load();
            ShowResult(result, AppResources.groupAddSuccessfully);
        }

        /// <summary>
        /// groupIds holds user ids: the group's active users minus those already in UserAssigned,
        /// so Load must have run. Example: group users 1 (active), 2 (inactive) and 3 (active) with
        /// user 3 assigned send [1]. When all are assigned, an empty list is still sent.
        /// </summary>
        private Task<bool> AddUsers(Models.GroupsUsers groupsUsers)
        {
            var groupIds = groupsUsers.Users.Where(x => x.Active).Select(g => g.Id).ToList();
            var usersId = UserAssigned.Select(u => u.Data.Id).ToList();
            var idUsersToAssing = groupIds
                                        .Except(usersId)
                                        .ToList();
            return taskServices.AddUsersTaskAsync(idTask, idUsersToAssing);
        }

        private async Task ExecuteRemoveUsersCommand()
        {
            IsBusy = true;
            // Only users ticked in the assigned list are removed; with none ticked no service call
            // is made and the userRemoveNone error shows.
            var usersId = UserAssigned.Where(u => u.IsSelected).Select(u => u.Data.Id).ToList();
            if (usersId.Count > 0)
            {
                bool res;
                if (planStatus == PlanStatus.Inactive)
                {
                    res = await taskServices.RemoveUsersPlannedTaskAsync(idTask, usersId);
                }
                else
                {
                    res = await taskServices.RemoveUsersTaskAsync(idTask, usersId);
                }
                // The lists are reloaded only on success, so after a failure the ticked users stay
                // ticked and the user can retry.
                if (res)
                {
                    await Load();
                }
                // The argument is an assignment, so SuccessMessage changes before ShowResult runs,
                // on failure too; it only becomes visible when the call succeeded.
                ShowResult(res, SuccessMessage = AppResources.userRemovedSucesful);

            }
            else
            {
                IsBusy = false;
                ErrMessage = AppResources.userRemoveNone;
                IsErrorVisible = true;
            }
        }

        /// <summary>
        /// Same pattern as removal, using the ticked unassigned users and the planned or live add
        /// call, with userAddNone when nothing is ticked.
        /// </summary>
        private async Task ExecuteAddUsersCommand()
        {
            IsBusy = true;
            var usersId = UserUnassigned.Where(u => u.IsSelected).Select(u => u.Data.Id).ToList();
            if (usersId.Count > 0)
            {
                bool res;
                if (planStatus == PlanStatus.Inactive)
                {
                    res = await taskServices.AddUsersPlannedTaskAsync(idTask, usersId);
                }
                else
                {
                    res = await taskServices.AddUsersTaskAsync(idTask, usersId);
                }

                if(res)
                {
                    await Load();
                }

                ShowResult(res, SuccessMessage = AppResources.userAssignedSucesful);
            }
            else
            {
                IsBusy = false;
                ErrMessage = AppResources.userAddNone;
                IsErrorVisible = true;
            }
        }

        /// <summary>
        /// Starts the users, groups and task requests together and awaits all three; if any fails,
        /// WhenAll throws before any property is touched, so the old lists remain. Each list
        /// property is then replaced by a new collection.
        /// </summary>
        private async Task Load()
        {
            var taskUsersByClient = clientServices.GetUsersByClientAsync(false);
            var taskGroupsByClient = clientServices.GetUserGroupsByClient();
            var taskTask = GetTaskAsync();
            await Task.WhenAll(taskUsersByClient, taskGroupsByClient, taskTask);
            TaskName = taskTask.Result.Name;
            UserAssigned = new MultiSelectObservableCollection<UserAssignedBaseViewModel>(taskTask.Result.AssignedUserList);
            // Client users already on the task are removed from the fetched list in place, then
            // inactive ones are dropped. Example: client users 1, 2, 3 (inactive) and 4 with user
            // 2 assigned leave 1 and 4 unassigned.
            HashSet<int> users = new HashSet<int>(taskTask.Result.AssignedUserList.Select(u => u.Id));
            taskUsersByClient.Result.RemoveAll(c => users.Contains(c.Id));
            UserUnassigned = new MultiSelectObservableCollection<UserAssignedBaseViewModel>(taskUsersByClient.Result.Where(x => x.Active));

            // Each client group lands in exactly one of the two lists, depending on whether its
            // IdGroup appears in the task's group list.
            List<int> idGroups = taskTask.Result.GroupList.Select(x => x.Id).ToList();
            List<Models.GroupsUsers> userAssigned = taskGroupsByClient.Result.Where(x => idGroups.Contains(x.IdGroup)).ToList();
            List<Models.GroupsUsers> unassignedGoups = taskGroupsByClient.Result.Where(x => !idGroups.Contains(x.IdGroup)).ToList();

            var expandList = new GroupsUsersExpandableGroupList();

            foreach (var group in userAssigned)
            {
                // Each group becomes an expandable entry built with false and filled with all its
                // users, inactive ones included.
                var expandableGroup = new GroupsUsersExpandableGroup(group, false);
                expandableGroup.AddRange(group.Users, NotifyCollectionChangedAction.Add);
                expandList.Add(expandableGroup);
            }
            Groups = expandList;

            var expandListUser = new GroupsUsersExpandableGroupList();
            foreach (var group in unassignedGoups)
            {
                // A planned-task group with no users falls through to the next test, which also
                // fails, so groups with no users are never listed; both branches add every member,
                // active or not.
                if (planStatus == PlanStatus.Inactive && group.Users.Count > 0)
                {
                    // Si no está activo el plan se muestran todos los grupos que tienen usuarios.
                    var expandableGroup = new GroupsUsersExpandableGroup(group, false);
                    expandableGroup.AddRange(group.Users, NotifyCollectionChangedAction.Add);
                    expandListUser.Add(expandableGroup);
                }
                else if (group.Users.Where(x => x.Active).ToList().Count > 0) // Si está activo el plan se muestran los grupos que tienen usuarios activos
                {
                    var expandableGroup = new GroupsUsersExpandableGroup(group, false);
                    expandableGroup.AddRange(group.Users, NotifyCollectionChangedAction.Add);
                    expandListUser.Add(expandableGroup);
                }
            }
            UnassignedGroups = expandListUser;
        }

        /// <summary>
        /// Entry point the page must await before using the commands: Load runs under the busy
        /// state, then the assigned-users list is shown.
        /// </summary>
        public async Task Init()
        {
            try
            {
                IsBusy = true;
                await Load();
                SelectedMenu = UserMenu.AssignedUsers;
                // Called explicitly because the SelectedMenu setter skips ToggleDataVisibility
                // when AssignedUsers was already selected.
                ToggleDataVisibility();

                IsBusy = false;
            }
            catch
            {
                // Any failure leaves the lists as they were and shows the service or generic
                // error; ShowResult also clears IsBusy, though the refresh flags are left as they
                // are.
                ShowResult(false);
            }
        }

        /// <summary>
        /// Inactive reads the planned task and any other status the live task; both yield a
        /// TaskBaseViewModel carrying the name, assigned users and groups that Load reads.
        /// </summary>
        private async Task<TaskBaseViewModel> GetTaskAsync()
        {
            TaskBaseViewModel task;
            if (planStatus == PlanStatus.Inactive)
            {
                task = await taskServices.GetPlannedTaskById(idTask);
            }
            else
            {
                task = await taskServices.GetTaskById(idTask);
            }

            return task;
        }

        /// <summary>
        /// Shows exactly one of the four lists for the selected menu; a value outside these four
        /// cases leaves the flags unchanged.
        /// </summary>
        private void ToggleDataVisibility()
        {
            switch (selectedMenu)
            {
                case UserMenu.AssignedUsers:
                    AssignedUserIsVisible = true;
                    UnassignedUserIsVisible = false;
                    GroupsIsVisible = false;
                    UnassignedGroupsIsVisible = false;
                    break;
                case UserMenu.UnassignedUsers:
                    AssignedUserIsVisible = false;
                    UnassignedUserIsVisible = true;
                    GroupsIsVisible = false;
                    UnassignedGroupsIsVisible = false;
                    break;
                case UserMenu.AssignedGroups:
                    AssignedUserIsVisible = false;
                    UnassignedUserIsVisible = false;
                    GroupsIsVisible = true;
                    UnassignedGroupsIsVisible = false;
                    break;
                case UserMenu.UnassignedGroups:
                    AssignedUserIsVisible = false;
                    UnassignedUserIsVisible = false;
                    GroupsIsVisible = false;
                    UnassignedGroupsIsVisible = true;
                    break;
            }
        }
    }
}

/*
 * GroupViewModel holds a group's id, name, selection flag and list of assigned users.
 */
using System.Collections.Generic;
using zenvevan.Core.ApiServices;
using zenvevan.Core.Extensions;
using zenvevan.Core.Helpers;
using zenvevan.ViewModels.Base;
using Xamarin.Forms;

namespace zenvevan.ViewModels
{
    public class GroupViewModel
    {
        public int Id { get; set; }

        public string GroupName { get; set; }

        public bool IsSelected { get; set; }

        public List<UserAssignedBaseViewModel> UserList { get; set; }

    }

    /// <summary>
    /// Inherits every group property and adds IdUser, so one object can carry a group alongside a
    /// user identifier.
    /// </summary>
    public class GroupUserViewModel : GroupViewModel
    {
        public int IdUser { get; set; }
    }
}

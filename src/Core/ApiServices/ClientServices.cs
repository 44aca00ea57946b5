/*
 * Reads the current client's users and groups from the API and turns them into view models for the
 * UI. Each method calls SetToken, then sends a GET under clients/{IdClient}, with the id taken
 * from Helpers.Settings. The body is deserialized with Json.NET, and any exception returns an
 * empty list. A caller therefore gets the same result for a failure as for a client with no data.
 */
using Newtonsoft.Json;
using zenvevan.Models.Business;
using zenvevan.Models.Constants;
using zenvevan.Models.Users;
using zenvevan.Core.ApiServices.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using zenvevan.Models;
using zenvevan.ViewModels;

namespace zenvevan.Core.ApiServices
{
    public class ClientServices : ApiBase
    {
        #region Constructor
        public ClientServices()
            : base(ApiConstants.urlBase )
        { }
        #endregion

        #region PublicMethod
        /// <summary>
        /// When all is false the query adds RoleId=3, so only users the server matches to that role
        /// come back; true fetches every user of the client. The status code is not inspected, so
        /// success depends on deserialization alone: an error body that is not a user list throws
        /// and lands in the catch.
        /// </summary>
        public async Task<List<UserAssignedBaseViewModel>> GetUsersByClientAsync(bool all = false)
        {
            try
            {
                List<UserAssignedBaseViewModel> assignedBase = new List<UserAssignedBaseViewModel>();
                SetToken();
                var response = all ? await Client.GetAsync(GetUrlApi($"clients/{Helpers.Settings.IdClient}/users")) :
                    await Client.GetAsync(GetUrlApi($"clients/{Helpers.Settings.IdClient}/users?RoleId=3"));
                var jsonUsers = await response.Content.ReadAsStringAsync();
                var users = JsonConvert.DeserializeObject<List<ClientUser>>(jsonUsers);
                // Name joins name and surname with one space. A null or empty photo URL is
                // replaced by ApiConstants.NoPic.
                return users.Select(c => new UserAssignedBaseViewModel
                {
                    Id = c.Id,
                    Name = c.Name + " " + c.Surname,
                    Phone = c.Phone,
                    ProfilePhotoUrl = string.IsNullOrEmpty(c.ProfilePhotoUrl) ? ApiConstants.NoPic : c.ProfilePhotoUrl,
                    Active = c.Active
                }).ToList();
            }
            catch
            {
                return new List<UserAssignedBaseViewModel>();
            }
        }

        /// <summary>
        /// Returns the Group models exactly as deserialized. GetUserGroupsByClient calls the same
        /// endpoint but flattens each group's members into view models.
        /// </summary>
        internal async Task<List<zenvevan.Models.Users.Group>> GetGroupsByClient()
        {
            try
            {
                SetToken();
                var response = await Client.GetAsync(GetUrlApi($"clients/{Helpers.Settings.IdClient}/groups"));
                var jsonUsers = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<List<zenvevan.Models.Users.Group>>(jsonUsers);
            }
            catch (Exception) { return new List<Models.Users.Group>(); }
        }

        internal async Task<List<zenvevan.Models.GroupsUsers>> GetUserGroupsByClient()
        {
            try
            {
                SetToken();
                List<Models.GroupsUsers> fromGroup = new List<Models.GroupsUsers>();
                var response = await Client.GetAsync(GetUrlApi($"clients/{Helpers.Settings.IdClient}/groups"));
                var jsonUsers = await response.Content.ReadAsStringAsync();
                var usersGroup = JsonConvert.DeserializeObject<List<zenvevan.Models.Users.Group>>(jsonUsers);
                // Each group becomes one GroupsUsers entry, and its members are mapped the same
                // way as in GetUsersByClientAsync. Entries are then sorted by group id ascending.
                // A single group whose UserList is null throws here, and the catch then discards
                // every group.
                return usersGroup.Select(g=> new Models.GroupsUsers() { IdGroup=g.Id,NameGroup=g.Name, 
                Users = g.UserList.Select(u=> new UserAssignedBaseViewModel() { Id=u.Id,Name = u.Name + " " + u.Surname, Phone = u.Phone, ProfilePhotoUrl = string.IsNullOrEmpty(u.ProfilePhotoUrl) ? ApiConstants.NoPic : u.ProfilePhotoUrl,Active=u.Active }).ToList() })
                    .OrderBy(g=>g.IdGroup).ToList();
            }
            catch (Exception) { return new List<Models.GroupsUsers>(); }
        }
        #endregion
    }
}

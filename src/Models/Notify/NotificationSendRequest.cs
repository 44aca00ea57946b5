/*
 * Holds the choices for sending a notification: the send method, the SendTo target, and the lists
 * of users and groups to reach.
 */
using Newtonsoft.Json;
using zenvevan.Models.Users;
using System.Collections.Generic;

namespace zenvevan.Models.Notify
{
    public class NotificationSendRequest
    {
        [JsonProperty("sendMethod")]
        public SendMethod SendMethod { get; set; }

        [JsonProperty("sendTo")]
        public SendTo SendTo { get; set; }

        [JsonProperty("userList")]
        public List<User> UserList { get; set; }

        [JsonProperty("groupList")]
        public List<Group> GroupList { get; set; }
    }
}

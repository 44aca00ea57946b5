/*
 * Holds one sent notification: its title, message, send date and code, and the parent Notification
 * with its NotificationId. It also records the send method and target, the attached documents, the
 * targeted groups and users, and the NotificationSendUser entries.
 */
using Newtonsoft.Json;
using zenvevan.Models.Business;
using zenvevan.Models.Users;
using System;
using System.Collections.Generic;

namespace zenvevan.Models.Notify
{
    public class NotificationSend
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("notificationId")]
        public int NotificationId { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("sentDate")]
        public DateTime SentDate { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("notification")]
        public Notification Notification { get; set; }

        [JsonProperty("sendMethod")]
        public SendMethod SendMethod { get; set; }

        [JsonProperty("sendTo")]
        public SendTo SendTo { get; set; }

        [JsonProperty("documentList")]
        public List<Document> DocumentList { get; set; }

        [JsonProperty("groupList")]
        public List<Group> GroupList { get; set; }

        [JsonProperty("userList")]
        public List<User> UserList { get; set; }

        /// <summary>
        /// Each entry carries its own NotificationSendId, UserId, response and read date, alongside
        /// the single nullable ReadDate on this record.
        /// </summary>
        [JsonProperty("notificationSendUserList")]
        public List<NotificationSendUser> NotificationSendUserList { get; set; }

        [JsonProperty("readDate")]
        public DateTime? ReadDate { get; set; }
    }
}

/*
 * Holds one user's record for a sent notification, linked by NotificationSendId and UserId, with
 * its date, message, read date and response.
 */
using Newtonsoft.Json;
using System;

namespace zenvevan.Models.Notify
{
    public class NotificationSendUser
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("notificationSendId")]
        public int NotificationSendId { get; set; }

        [JsonProperty("userId")]
        public int UserId { get; set; }

        [JsonProperty("date")]
        public DateTime Date { get; set; }

        /// <summary>
        /// Nullable, so null, true and false are three distinct states, kept apart from
        /// RequireResponse.
        /// </summary>
        [JsonProperty("response")]
        public bool? Response { get; set; }

        /// <summary>
        /// Written as Business.ClientUser because this file imports no Business namespace. The name
        /// resolves through the enclosing zenvevan.Models namespace.
        /// </summary>
        [JsonProperty("user")]
        public Business.ClientUser User { get; set; }

        [JsonProperty("requireResponse")]
        public bool RequireResponse { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("readDate")]
        public DateTime? ReadDate { get; set; }
    }
}

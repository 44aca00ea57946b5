using Newtonsoft.Json;
using zenvevan.Models.Business;
using zenvevan.Models.Notify;
using System;

namespace zenvevan.Models.ApiServices
{
    /// <summary>
    /// One notification in the inbox of the signed-in user. ActivatedPlan or Task is set for a
    /// notification about a plan or a task; both are null for a custom notification.
    /// </summary>
    public class NotificationHistory
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        /// <summary>
        /// Image URL, empty when there is no image.
        /// </summary>
        [JsonProperty("image")]
        public string Image { get; set; }

        [JsonProperty("sendDate")]
        public DateTime SendDate { get; set; }

        /// <summary>
        /// Null while the user has not answered.
        /// </summary>
        [JsonProperty("response")]
        public bool? Response { get; set; }

        [JsonProperty("requireResponse")]
        public bool RequireResponse { get; set; }

        [JsonProperty("activatedPlan")]
        public ActivatedPlan ActivatedPlan { get; set; }

        [JsonProperty("task")]
        public NotificationTask Task { get; set; }

        /// <summary>
        /// Null until the user opens the notification.
        /// </summary>
        [JsonProperty("readDate")]
        public DateTime? ReadDate { get; set; }
    }
}

using Newtonsoft.Json;

namespace zenvevan.Models.ApiServices
{
    /// <summary>
    /// Body of POST notificationssends/{id}/response: the user's yes or no.
    /// </summary>
    public class NotificationResponseRequest
    {
        [JsonProperty("response")]
        public bool Response { get; set; }
    }
}

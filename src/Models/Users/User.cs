using Newtonsoft.Json;
using zenvevan.Models.Business;

namespace zenvevan.Models.Users
{
    /// <summary>
    /// User as the rest of the app reads it: the UserDeprecated shape plus the client it belongs to.
    /// </summary>
    public class User : UserDeprecated
    {
        [JsonProperty("clientId")]
        public int ClientId { get; set; }
    }
}

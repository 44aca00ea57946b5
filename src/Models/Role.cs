using Newtonsoft.Json;

namespace zenvevan.Models
{
    /// <summary>
    /// Role of a user. Id 3 opens the user screens and 4 the supervisor screens.
    /// </summary>
    public class Role
    {
        [JsonProperty("id")]
        public int Id { get; set; }
    }
}

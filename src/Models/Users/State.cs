using Newtonsoft.Json;

namespace zenvevan.Models.Users
{
    /// <summary>
    /// State or province of a client user.
    /// </summary>
    public class State
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }
}

using Newtonsoft.Json;

namespace zenvevan.Models.Users
{
    /// <summary>
    /// Country of a client user.
    /// </summary>
    public class Country
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }
}

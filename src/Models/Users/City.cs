using Newtonsoft.Json;

namespace zenvevan.Models.Users
{
    /// <summary>
    /// City of a client user.
    /// </summary>
    public class City
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }
}

using Newtonsoft.Json;

namespace zenvevan.Models
{
    /// <summary>
    /// The customer account that users, groups, plans and notifications belong to.
    /// </summary>
    public class Client
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }
}

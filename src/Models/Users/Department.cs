using Newtonsoft.Json;

namespace zenvevan.Models.Users
{
    /// <summary>
    /// Department a client user works in.
    /// </summary>
    public class Department
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }
}

using Newtonsoft.Json;

namespace zenvevan.Models.Users
{
    /// <summary>
    /// Department a client user works in.
    /// </summary>
    public class Department
    {
        [JsonProperty("name")]
        public string Name { get; set; }
    }
}

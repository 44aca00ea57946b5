using Newtonsoft.Json;

namespace zenvevan.Models
{
    /// <summary>
    /// A template task chosen when a plan is activated with only some of its tasks.
    /// </summary>
    public class PlannedTask
    {
        [JsonProperty("id")]
        public int Id { get; set; }
    }
}

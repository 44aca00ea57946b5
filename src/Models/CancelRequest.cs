using Newtonsoft.Json;

namespace zenvevan.Models
{
    /// <summary>
    /// Body of POST plans/activated/{id}/cancel.
    /// </summary>
    public class CancelRequest
    {
        [JsonProperty("reason")]
        public string Reason { get; set; }
    }
}

using Newtonsoft.Json;

namespace zenvevan.Models
{
    /// <summary>
    /// Content of a Document. Data is the base64 payload of an upload; for a chat file it is the
    /// file name in blob storage.
    /// </summary>
    public class File
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("mimeType")]
        public string MimeType { get; set; }

        [JsonProperty("extension")]
        public string Extension { get; set; }

        [JsonProperty("data")]
        public string Data { get; set; }
    }
}

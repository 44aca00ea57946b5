using Newtonsoft.Json;
using System;

namespace zenvevan.Models
{
    /// <summary>
    /// File attached to a plan, task, chat message or notification. A name ending in
    /// ApiConstants.PdfExt is a PDF; any other name is an image.
    /// </summary>
    public class Document
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("fileUrl")]
        public string FileUrl { get; set; }

        [JsonProperty("creationDate")]
        public DateTime CreationDate { get; set; }

        [JsonProperty("file")]
        public File File { get; set; }
    }
}

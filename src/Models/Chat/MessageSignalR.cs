/*
 * Holds two shapes of chat message. MessageSignalR carries the sender id, name, profile image and
 * text, plus file fields, all under explicit JSON keys. MessageDocModel keeps only the date and
 * file fields of an attachment.
 */
using Newtonsoft.Json;
using System;

namespace zenvevan.Models.Chat
{
    public class MessageSignalR
    {
        [JsonProperty("idUser")]
        public int IdUser { get; set; }

        [JsonProperty("text")]
        public string Text { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("profileImage")]
        public string ProfileImage { get; set; }

        [JsonProperty("dateMessage")]
        public DateTime DateMessage { get; set; }

        [JsonProperty("hasDocument")]
        public bool HasDocument { get; set; }

        [JsonProperty("isImage")]
        public bool IsImage { get; set; }

        [JsonProperty("fileName")]
        public string FileName { get; set; }

        [JsonProperty("fileUrl")]
        public string FileUrl { get; set; }
    }

    /// <summary>
    /// Has no JsonProperty attributes, so it serializes under its C# property names unless
    /// serializer settings rename them.
    /// </summary>
    public class MessageDocModel
    {
        public DateTime DateMessage { get; set; }

        public string FileName { get; set; }

        public  string FileUrl { get; set; }

        public bool IsImage { get; set; }
    }
}

/*
 * Holds one chat message with its text, code, sender, attached document, related task and creation
 * date, bound by Newtonsoft.Json attributes.
 */
using Newtonsoft.Json;
using zenvevan.Models.Business;
using zenvevan.Models.Users;
using System;

namespace zenvevan.Models.Chat
{
    public class ChatMessage
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("user")]
        public User User { get; set; }

        [JsonProperty("document")]
        public Document Document { get; set; }

        [JsonProperty("task")]
        public TaskModel Task { get; set; }

        /// <summary>
        /// Not nullable, so a message without this key gets DateTime.MinValue.
        /// </summary>
        [JsonProperty("creationDate")]
        public DateTime CreationDate { get; set; }

    }
}

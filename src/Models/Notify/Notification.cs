using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace zenvevan.Models.Notify
{
    /// <summary>
    /// Notification template of a client, which can be sent many times.
    /// </summary>
    public class Notification
    {
        public Notification()
        {
        }

        /// <summary>
        /// For a template to create or update: the user writing it and the client it belongs to.
        /// </summary>
        public Notification(int idUser, int idClient)
        {
            CreatorUserId = idUser;
            ClientId = idClient;
        }

        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("creatorUserId")]
        public int CreatorUserId { get; set; }

        [JsonProperty("clientId")]
        public int ClientId { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        /// <summary>
        /// Whether the recipients are asked for a yes or no answer.
        /// </summary>
        [JsonProperty("withResponse")]
        public bool WithResponse { get; set; }

        [JsonProperty("creationDate")]
        public DateTime CreationDate { get; set; }

        /// <summary>
        /// Null until the template is first sent.
        /// </summary>
        [JsonProperty("sentDate")]
        public DateTime? SentDate { get; set; }

        /// <summary>
        /// The first document is the notification's image.
        /// </summary>
        [JsonProperty("documentList")]
        public List<Document> DocumentList { get; set; }
    }
}

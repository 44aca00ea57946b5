/*
 * Holds a plan record as Newtonsoft.Json reads it, with its client, creator, documents, task
 * count, order and deleted flag.
 */
using Newtonsoft.Json;
using zenvevan.Models.Users;
using System;
using System.Collections.Generic;

namespace zenvevan.Models.Business
{
    public class Plan
    {
        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("type")]
        public PlanType? Type { get; set; }
        /// <summary>
        /// Not nullable, so an absent date leaves DateTime.MinValue.
        /// </summary>
        [JsonProperty("creationDate")]
        public DateTime CreationDate { get; set; }
        [JsonProperty("client")]
        public Client Client { get; set; }
        [JsonProperty("creator")]
        public Client Creator { get; set; }
        [JsonProperty("documentList")]
        public List<Document> DocumentList { get; set; }
        [JsonProperty("taskCount")]
        public int TaskCount { get; set; }
        /// <summary>
        /// Binds the capitalised key "Deleted" to the lower-case property deleted. Only the
        /// attribute's key matters in the JSON.
        /// </summary>
        [JsonProperty("Deleted")]
        public bool deleted { get; set; }
        [JsonProperty("order")]
        public int Order { get; set; }
    }
}

/*
 * Holds one task with lower-case property names and no JSON attributes, so Newtonsoft.Json binds
 * keys by name, ignoring case when no exact match exists. Several members are typed object and
 * receive whatever token the JSON holds, such as a JObject or JArray, rather than a typed model.
 */
using System;
using System.Collections.Generic;

namespace zenvevan.Models.Business
{
    public class ActivedTask
    {
        public int id { get; set; }
        public object activatedPlan { get; set; }
        public int plannedTaskId { get; set; }
        public bool isPlanned { get; set; }
        /// <summary>
        /// A plain int, not an enum. completionTime below is a non-nullable int, so a JSON null
        /// there fails deserialization.
        /// </summary>
        public int status { get; set; }
        public string title { get; set; }
        public string description { get; set; }
        public int completionTime { get; set; }
        public bool autoActivate { get; set; }
        public string location { get; set; }
        public List<ClientUser> userList { get; set; }
        public object groupList { get; set; }
        public object documentList { get; set; }
        public string tags { get; set; }
        public object activatedByUser { get; set; }
        public DateTime? activationDate { get; set; }
        public object cancelledByUser { get; set; }
        public DateTime? inProgressDate { get; set; }
        public object inProgressByUser { get; set; }
        public DateTime? cancellationDate { get; set; }
        public object completedByUser { get; set; }
        public DateTime? completionDate { get; set; }
        public bool assistanceRequired { get; set; }
        public DateTime? schedule { get; set; }
        public List<string> tagList { get; set; }
        public bool isOverdue { get; set; }
    }
}

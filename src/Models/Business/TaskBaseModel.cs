/*
 * Holds the editable fields of a task. Most properties have no attribute, so Newtonsoft.Json binds
 * them by name. Location comes as text, a coordinates string and nullable latitude and longitude.
 */
using Newtonsoft.Json;
using zenvevan.Core.Helpers;
using System;
using System.Collections.Generic;

namespace zenvevan.Models.Business
{
    public class TaskBaseModel
    {
        public int id { get; set; }
        public object plan { get; set; }
        public string title { get; set; }
        public string description { get; set; }
        /// <summary>
        /// Nullable here, unlike the int completionTime in ActivedTask, so a task sent without a
        /// time deserializes without error.
        /// </summary>
        public int? completionTime { get; set; }
        public bool autoActivate { get; set; }
        public string location { get; set; }
        public string coordinates { get; set; }
        public double? latitude { get; set; }
        public double? longitude { get; set; }
        public List<ClientUser> userList { get; set; }
        public object groupList { get; set; }
        public object memberList { get; set; }
        public object documentList { get; set; }
        public string tags { get; set; }
        public List<string> tagList { get; set; }
        public bool deleted { get; set; }
        public DateTime? Schedule { get; set; }
        public bool RepetitiveInstance { get; set; }
        public bool Repetitive { get; set; }
        public string Periodicity { get; set; }

        /// <summary>
        /// Only RepeatAt goes through StringToLocalDateTimeConverter instead of default string
        /// handling, so its form in the JSON depends on that converter.
        /// </summary>
        [JsonConverter(typeof(StringToLocalDateTimeConverter))]
        public string RepeatAt { get; set; }

        public bool RepeatEnabled { get; set; }

        [JsonProperty("totalUsers")]
        public int TotalUsers { get; set; }
    }
}

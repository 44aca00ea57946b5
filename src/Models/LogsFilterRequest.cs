using Newtonsoft.Json;
using System;

namespace zenvevan.Models
{
    /// <summary>
    /// Date range, and optionally a group, to filter a history log by.
    /// </summary>
    public class LogsFilterRequest
    {
        [JsonProperty("dateFrom")]
        public DateTime DateFrom { get; set; }

        [JsonProperty("dateTo")]
        public DateTime DateTo { get; set; }

        /// <summary>
        /// Null for all groups.
        /// </summary>
        [JsonProperty("groupId")]
        public int? GroupId { get; set; }
    }
}

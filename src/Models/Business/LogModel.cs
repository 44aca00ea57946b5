using Newtonsoft.Json;
using zenvevan.Models.Users;
using System;
using System.Collections.Generic;

namespace zenvevan.Models.Business
{
    /// <summary>
    /// modelo de información para mostrar los logs de los planes y sus acciones(activo, inactivo, completado)
    /// </summary>
    public class LogModel
    {
        /// <summary>
        /// Fields map from lowercase keys except Action, whose key is "Action".
        /// </summary>
        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("user")]
        public User User { get; set; }
        [JsonProperty("Action")]
        public LogActionType Action { get; set; }
        [JsonProperty("date")]
        public DateTime Date { get; set; }
        /// <summary>
        /// Key of the logged resource, stored as text.
        /// </summary>
        [JsonProperty("keyResource")]
        public string KeyResource { get; set; }
        [JsonProperty("groupList")]
        public List<Group> GroupList { get; set; }
    }
}

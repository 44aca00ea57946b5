using Newtonsoft.Json;
using zenvevan.Models.Users;
using System.Collections.Generic;

namespace zenvevan.Models.Business
{
    /// <summary>
    /// Older group shape kept under a separate name. Group from zenvevan.Models.Users is the one
    /// referenced elsewhere.
    /// </summary>
    public class GroupDeprecated
    {
        /// <summary>
        /// Identificador
        /// </summary>
        [JsonProperty("id")]
        public int Id { get; set; }

        /// <summary>
        /// Nombre.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Cliente.
        /// </summary>
        [JsonProperty("client")]
        public Client Client { get; set; }
        /// <summary>
        /// Members as client users.
        /// </summary>
        [JsonProperty("userList")]
        public List<ClientUser> UserList { get; set; }
    }
}

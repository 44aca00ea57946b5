using Newtonsoft.Json;
using zenvevan.Models.Users;
using System.Collections.Generic;

namespace zenvevan.Models.Business
{
    /// <summary>
    /// A User that belongs to a client, with contact, location and group membership data.
    /// </summary>
    public class ClientUser : User
    {
        /// <summary>
        /// cliente
        /// </summary>
        [JsonProperty("client")]
        public Client Client { get; set; }

        /// <summary>
        /// dirección
        /// </summary>
        [JsonProperty("address")]
        public string Address { get; set; }

        /// <summary>
        /// numero de telefono
        /// </summary>
        [JsonProperty("phone")]
        public string Phone { get; set; }

        /// <summary>
        /// codigo postal
        /// </summary>
        [JsonProperty("zipCode")]
        public string ZipCode { get; set; }

        /// <summary>
        /// coordenas
        /// </summary>
        [JsonProperty("coordinates")]
        public string Coordinates { get; set; }

        /// <summary>
        /// país
        /// </summary>
        [JsonProperty("country")]
        public Country Country { get; set; }

        /// <summary>
        /// estado
        /// </summary>
        [JsonProperty("state")]
        public State State { get; set; }

        /// <summary>
        /// cuidad
        /// </summary>
        [JsonProperty("city")]
        public City City { get; set; }

        /// <summary>
        /// departemento
        /// </summary>
        [JsonProperty("department")]
        public Department Department { get; set; }

        /// <summary>
        /// persona de contacto
        /// </summary>
        [JsonProperty("contactPerson")]
        public bool ContactPerson { get; set; }


        /// <summary>
        /// grupo en el que pertenece.
        /// </summary>
        [JsonProperty("groupList")]
        public List<Group> GroupList { get; set; }

    }
}

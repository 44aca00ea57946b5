using Newtonsoft.Json;
using zenvevan.Models.Business;
using System;

namespace zenvevan.Models.Notify
{
    /// <summary>
    /// Links one notification to one user, with that user's read and delete state.
    /// </summary>
    public class NotificationUser
    {
        /// <summary>
        /// identificador.
        /// </summary>
        [JsonProperty("id")]
        public int Id { get; set; }

        /// <summary>
        /// identificador de notificacion.
        /// </summary>
        [JsonProperty("notificationId")]
        public int NotificationId { get; set; }

        /// <summary>
        /// identificador de usuario.
        /// </summary>
        [JsonProperty("userId")]
        public int UserId { get; set; }

        /// <summary>
        /// fecha de la notificación.
        /// </summary>
        [JsonProperty("notificationDate")]
        public DateTime NotificationDate { get; set; }

        /// <summary>
        /// fecha de un mesaje leido por el usuario
        /// </summary>
        [JsonProperty("readDate")]
        public DateTime? ReadDate { get; set; }

        /// <summary>
        /// bandera de mensaje eliminado por el usuario
        /// </summary>
        [JsonProperty("deleted")]
        public bool Deleted { get; set; }

        /// <summary>
        /// fecha de cuando se elminio el mensaje
        /// </summary>
        [JsonProperty("deletedDate")]
        public DateTime? DeletedDate { get; set; }


        /// <summary>
        /// Full user details, filled in only when the server expands them.
        /// </summary>
        [JsonProperty("user")]
        public ClientUser User { get; set; }

        [JsonProperty("notification")]
        public Notification Notification { get; set; }
    }
}

using Newtonsoft.Json;
using System;

namespace zenvevan.Models.Business
{
    /// <summary>
    /// Old user shape that only maps JSON. The keys "Email" and "Password" are capitalized, unlike
    /// the other keys.
    /// </summary>
    public class UserDeprecated
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("surname")]
        public string Surname { get; set; }

        [JsonProperty("fullName")]
        public string FullName { get; set; }

        [JsonProperty("Email")]
        public string Email { get; set; }

        /// <summary>
        /// Plain string property with no conversion. Whatever the JSON carries is held as is, and
        /// this object sends it back as is when serialized.
        /// </summary>
        [JsonProperty("Password")]
        public string Password { get; set; }

        /// <summary>
        ///     Indica si el usuario esta activo e él sistema
        /// </summary>
        [JsonProperty("active")]
        public bool Active { get; set; }

        [JsonProperty("role")]
        public Role Role { get; set; }

        /// <summary>
        ///     Contiene la última vez que el cliente hace loging
        /// </summary>
        [JsonProperty("lastLogin")]
        public string LastLogin { get; set; }

        /// <summary>
        ///  Indica si debera cambiar su actual contraseña
        /// </summary>
        [JsonProperty("mustChangePassword")]
        public bool MustChangePassword { get; set; }

        /// <summary>
        /// Not nullable. If the key is missing, this stays DateTime.MinValue.
        /// </summary>
        [JsonProperty("creationDate")]
        public DateTime CreationDate { get; set; }

        /// <summary>
        ///     Contiene la dirección de almacenamiento de la foto de perfil del usuario
        /// </summary>
        [JsonProperty("profilePhotoUrl")]
        public string ProfilePhotoUrl { get; set; }
    }
}

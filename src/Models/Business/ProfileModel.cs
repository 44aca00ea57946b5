/*
 * Holds a user's profile fields, including role and photo, bound to JSON keys through
 * Newtonsoft.Json attributes.
 */
using Newtonsoft.Json;
using zenvevan.Models.Users;

namespace zenvevan.Models.Business
{
    public class ProfileModel
    {
        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("surname")]
        public string Surname { get; set; }
        [JsonProperty("fullName")]
        public string FullName { get; set; }
        [JsonProperty("email")]
        public string Email { get; set; }
        [JsonProperty("password")]
        public string Password { get; set; }
        /// <summary>
        /// The JSON key is "active", so the property name Acive never appears in the payload. The
        /// same holds for profilePhoto, which is bound to "ProfilePhoto".
        /// </summary>
        [JsonProperty("active")]
        public bool Acive { get; set; }
        [JsonProperty("role")]
        public Role Role { get; set; }
        [JsonProperty("ProfilePhoto")]
        public string profilePhoto { get; set; }
    }
}

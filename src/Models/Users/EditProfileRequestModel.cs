using Newtonsoft.Json;

namespace zenvevan.Models.Users
{
    /// <summary>
    /// Body of POST profile.
    /// </summary>
    public class EditProfileRequestModel
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("surname")]
        public string Surname { get; set; }

        /// <summary>
        /// Base64 text of the new photo. UpdateProfilePhoto true with no photo removes it.
        /// </summary>
        [JsonProperty("profilePhoto")]
        public string ProfilePhoto { get; set; }

        [JsonProperty("updateProfilePhoto")]
        public bool UpdateProfilePhoto { get; set; }
    }
}

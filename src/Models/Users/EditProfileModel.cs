using Newtonsoft.Json;

namespace zenvevan.Models.Users
{
    /// <summary>
    /// Profile of the signed-in user as returned by GET profile.
    /// </summary>
    public class EditProfileModel
    {
        [JsonProperty("client")]
        public Client Client { get; set; }

        /// <summary>
        /// Null when the user has no department.
        /// </summary>
        [JsonProperty("department")]
        public Department Department { get; set; }

        [JsonProperty("profilePhotoUrl")]
        public string ProfilePhotoUrl { get; set; }
    }
}

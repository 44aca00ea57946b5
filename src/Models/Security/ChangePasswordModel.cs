/*
 * Holds the old and new password, which Json.NET writes as oldPassword and newPassword.
 */
using Newtonsoft.Json;

namespace zenvevan.Models.Security
{
    /// <summary>
    /// Body of POST users/changePassword.
    /// </summary>
    public class ChangePasswordModel
    {
        [JsonProperty("oldPassword")]
        public string OldPassword { get; set; }

        [JsonProperty("newPassword")]
        public string NewPassword { get; set; }
    }
}

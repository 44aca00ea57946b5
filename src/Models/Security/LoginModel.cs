using Newtonsoft.Json;

namespace zenvevan.Models.Security
{
    /// <summary>
    /// Body of POST login.
    /// </summary>
    public class LoginModel
    {
        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }
    }
}

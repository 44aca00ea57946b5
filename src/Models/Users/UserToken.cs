using Newtonsoft.Json;

namespace zenvevan.Models.Users
{
    /// <summary>
    /// Answer of a login: the bearer token and the signed-in user.
    /// </summary>
    public class UserToken
    {
        [JsonProperty("token")]
        public string Token { get; set; }

        [JsonProperty("user")]
        public User User { get; set; }
    }
}

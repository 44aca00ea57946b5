// Stands in for Microsoft.Azure.NotificationHubs.RegistrationDescription: a device's push registration (id and tags).
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Microsoft.Azure.NotificationHubs
{
    public class RegistrationDescription
    {
        [JsonProperty("registrationId", NullValueHandling = NullValueHandling.Ignore)]
        public string RegistrationId { get; set; }

        [JsonProperty("tags")]
        public ISet<string> Tags { get; set; } = new HashSet<string>();
    }
}

// Stands in for Microsoft.Azure.NotificationHubs.NotificationHubClient: reads, creates and updates registrations over HTTP
// at the connection string's Endpoint (the local server): POST/GET/PUT nh/{hub}/registrations[/{id}].
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Microsoft.Azure.NotificationHubs
{
    public class NotificationHubClient
    {
        static readonly HttpClient http = new HttpClient();

        readonly string registrationsUrl;

        NotificationHubClient(string endpoint, string notificationHubPath)
        {
            registrationsUrl = endpoint.TrimEnd('/') + "/nh/" + Uri.EscapeDataString(notificationHubPath) + "/registrations";
        }

        /// <summary>
        /// Only Endpoint is read from the connection string. The shared access key name and key are
        /// ignored and no request is signed, unlike the Azure client, which authenticates each call
        /// with them.
        /// </summary>
        public static NotificationHubClient CreateClientFromConnectionString(string connectionString, string notificationHubPath)
        {
            foreach (var part in connectionString.Split(';'))
            {
                var index = part.IndexOf('=');
                if (index > 0 && part.Substring(0, index).Trim().Equals("Endpoint", StringComparison.OrdinalIgnoreCase))
                    return new NotificationHubClient(part.Substring(index + 1).Trim(), notificationHubPath);
            }
            throw new ArgumentException("The connection string has no Endpoint.", nameof(connectionString));
        }

        public async Task<TRegistrationDescription> GetRegistrationAsync<TRegistrationDescription>(string registrationId)
            where TRegistrationDescription : RegistrationDescription
        {
            var response = await http.GetAsync(RegistrationUrl(registrationId)).ConfigureAwait(false);
            return await ReadAsync<TRegistrationDescription>(response).ConfigureAwait(false);
        }

        public async Task<TRegistrationDescription> CreateRegistrationAsync<TRegistrationDescription>(TRegistrationDescription registration)
            where TRegistrationDescription : RegistrationDescription
        {
            // Only the tags are posted, and the registration's device handle and platform are
            // dropped. The Azure client sends these with every new registration.
            var body = JsonConvert.SerializeObject(new { tags = registration.Tags });
            var response = await http.PostAsync(registrationsUrl, Json(body)).ConfigureAwait(false);
            return await ReadAsync<TRegistrationDescription>(response).ConfigureAwait(false);
        }

        public async Task<TRegistrationDescription> UpdateRegistrationAsync<TRegistrationDescription>(TRegistrationDescription registration)
            where TRegistrationDescription : RegistrationDescription
        {
            var body = JsonConvert.SerializeObject(registration);
            var response = await http.PutAsync(RegistrationUrl(registration.RegistrationId), Json(body)).ConfigureAwait(false);
            return await ReadAsync<TRegistrationDescription>(response).ConfigureAwait(false);
        }

        string RegistrationUrl(string registrationId) => registrationsUrl + "/" + Uri.EscapeDataString(registrationId);

        static StringContent Json(string body) => new StringContent(body, Encoding.UTF8, "application/json");

        static async Task<T> ReadAsync<T>(HttpResponseMessage response)
        {
            using (response)
            {
                response.EnsureSuccessStatusCode();
                var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                return JsonConvert.DeserializeObject<T>(json);
            }
        }
    }
}

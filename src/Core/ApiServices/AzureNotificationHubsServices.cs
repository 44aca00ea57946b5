/*
 * Keeps a device's push registration on the notification hub tagged. Each call builds a hub client
 * from the connection constants, loads the registration by the stored ID, edits its tag set and
 * writes the registration back. The registration ID is held in a static property, so the most
 * recently constructed instance sets the ID that every instance uses.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Azure.NotificationHubs;
using zenvevan.Core.ApiServices.Base;
using zenvevan.Core.Helpers;
using zenvevan.Models.Constants;
using Xamarin.Forms;

namespace zenvevan.Core.ApiServices
{
    public class AzureNotificationHubsServices : ApiBase
    {
        private static string _registrationId { get; set; }
        public AzureNotificationHubsServices(string registrationId) : base(ApiConstants.urlBase)
        {
            _registrationId = registrationId;
        }

        public async Task<bool> AddTag(string tag)
        {
            try
            {
                NotificationHubClient hub;
                hub = NotificationHubClient
                .CreateClientFromConnectionString(ApiConstants.NotificationHubs, ApiConstants.NotificationHubName);

                var registration = await hub.GetRegistrationAsync<RegistrationDescription>(_registrationId);
                // Clearing first means each call replaces all earlier tags, leaving only the
                // platform tag and the given one.
                registration.Tags.Clear();

                if (Device.RuntimePlatform == "iOS")
                {
                    registration.Tags.Add(Settings.RegistrationTag);
                }
                else
                {
                    registration.Tags.Add("Android");
                }
                
                registration.Tags.Add(tag);

                await hub.UpdateRegistrationAsync(registration);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            // Returns true even when the lookup or the update threw; failures only reach the
            // console.
            return true;
        }

        public async Task<bool> RemoveTag(string tag)
        {
            try
            {
                NotificationHubClient hub;
                hub = NotificationHubClient
                .CreateClientFromConnectionString(ApiConstants.NotificationHubs, ApiConstants.NotificationHubName);

                var registration = await hub.GetRegistrationAsync<RegistrationDescription>(_registrationId);
                // Only the given tag is removed; the others, including the platform tag, stay.
                registration.Tags.Remove(tag);

                await hub.UpdateRegistrationAsync(registration);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return true;
        }
    }
}

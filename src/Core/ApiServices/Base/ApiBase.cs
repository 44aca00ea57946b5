/*
 * Shared HTTP plumbing for API services. It builds request URLs from a base address, serialises
 * bodies as JSON, and stamps the bearer token and language onto the instance's client. SetToken or
 * SetTokenWithLanguage must run before a call that needs them, because they change the client's
 * default headers, which then apply to every later request. A 401 passed to ChechSession ends the
 * stored session and returns the app to the login page.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using zenvevan.Core.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace zenvevan.Core.ApiServices.Base
{
    public class ApiBase
    {
        private readonly string urlBase;

        protected TimerHttpClient Client { get; } = new TimerHttpClient();

        protected JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings
        {
            DateTimeZoneHandling = DateTimeZoneHandling.Local,
            NullValueHandling = NullValueHandling.Ignore
        };

        protected ApiBase(string urlBase)
        {
            this.urlBase = urlBase;
        }

        public bool StatusNetwork => RequestCurrentNetworkState();

        public bool RequestCurrentNetworkState()
        {
            return Connectivity.NetworkAccess == NetworkAccess.Internet;
        }

        protected string GetUrlApi(string relativePath)
        {
            // Trimming on both sides joins the parts with exactly one slash: a base of "api/" and
            // a path of "/users" give "api/users".
            return urlBase.TrimEnd('/') + "/" + relativePath.TrimStart('/');
        }

        protected string PostPasswordResetUrlApi(string mail)
        {
            return GetUrlApi($"users/passwordReset?email={Uri.EscapeDataString(mail)}");
        }

        protected HttpContent GetContent(object model)
        {
            return new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
        }

        protected void SetToken()
        {
            Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Settings.SecurityToken);
        }

        protected void SetTokenWithLanguage()
        {
            SetToken();
            SetLanguaje();
        }

        protected void SetLanguaje()
        {
            // Clearing first makes repeated calls replace the language instead of piling up extra
            // Accept-Language entries.
            Client.DefaultRequestHeaders.AcceptLanguage.Clear();
            Client.DefaultRequestHeaders.AcceptLanguage.Add(new StringWithQualityHeaderValue(Settings.DefaultLanguaje));
        }

        /// <summary>
        /// A 401 means the stored token is no longer valid: the session ends and the user signs in again.
        /// </summary>
        protected void ChechSession(HttpStatusCode statusCode)
        {
            if (statusCode != HttpStatusCode.Unauthorized)
                return;

            // The token and flag are cleared at once. The database delete and the page swap are
            // posted to the UI thread, because replacing MainPage has to happen there.
            Settings.SecurityToken = string.Empty;
            Settings.HasLoggedIn = false;
            Device.BeginInvokeOnMainThread(async () =>
            {
                await App.Database.DeleteTokenUser();
                Application.Current.MainPage = new NavigationPage(new LoginPage());
            });
        }

        protected async Task ProcessErrorResponse(HttpResponseMessage response)
        {
            // Never completes normally: the body is read as text and thrown together with the
            // status code.
            throw new BaseServicesException(response.StatusCode, await response.Content.ReadAsStringAsync());
        }
    }
}

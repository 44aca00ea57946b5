/*
 * Wraps HttpClient's GET and POST so each awaited call runs inside a stopwatch, then returns the
 * base response unchanged.
 */
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Threading.Tasks;

namespace zenvevan.Core.ApiServices.Base
{
    public class TimerHttpClient : HttpClient
    {
        /// <summary>
        /// These methods hide the base ones through new, so they run only when the variable's
        /// static type is TimerHttpClient.
        /// </summary>
        public new async Task<HttpResponseMessage> GetAsync(string requestUri)
        {
            var sw = Stopwatch.StartNew();
            var response = await base.GetAsync(requestUri);
            sw.Stop();

            return response;
        }

        public new async Task<HttpResponseMessage> PostAsync(string requestUri, HttpContent httpContent)
        {
            var sw = Stopwatch.StartNew();
            var response = await base.PostAsync(requestUri, httpContent);
            sw.Stop();

            return response;
        }
    }
}

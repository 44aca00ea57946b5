/*
 * Offline-mode exception whose message is the offlineMode resource string.
 */
using zenvevan.Resources;

namespace zenvevan.Core.ApiServices.Base
{
    public class InternetExceptionException : BaseServicesException
    {
        public InternetExceptionException() : base(AppResources.offlineMode) { }
    }
}

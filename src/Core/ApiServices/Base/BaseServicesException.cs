/*
 * Exception for service-call failures that can carry an HTTP status code. Constructors given no
 * message fall back to the generic error text from AppResources.
 */
using System;
using System.Net;
using zenvevan.Resources;

namespace zenvevan.Core.ApiServices.Base
{
    public class BaseServicesException : ApplicationException
    {
        public BaseServicesException(Exception innerException) 
            : base(AppResources.MessageGenericError, innerException)
        {
        }

        public BaseServicesException()
            : base(AppResources.MessageGenericError)
        {
        }

        public BaseServicesException(string message)
           : base(message)
        {
        }

        public BaseServicesException(string message, Exception innerException) 
            : base(message, innerException)
        {
        }

        public BaseServicesException(HttpStatusCode httpStatusCode, string message) 
            : base(message)
        {
            HttpStatusCode = httpStatusCode;
        }

        public BaseServicesException(HttpStatusCode httpStatusCode)
           : base(AppResources.MessageGenericError)
        {
            HttpStatusCode = httpStatusCode;
        }


        /// <summary>
        /// Get-only, so it is set only by the two status-code constructors. The others leave it at
        /// default(HttpStatusCode), which is 0.
        /// </summary>
        public HttpStatusCode HttpStatusCode { get; }
    }
}

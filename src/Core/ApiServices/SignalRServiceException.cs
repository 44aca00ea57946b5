/*
 * Wraps any exception raised while sending a chat message, keeping it as the inner exception.
 */
using System;
using zenvevan.Core.ApiServices.Base;

namespace zenvevan.Core.ApiServices
{
    public class SignalRServiceException : BaseServicesException
    {
        public SignalRServiceException(Exception innerException) : base(innerException) { }
    }
}

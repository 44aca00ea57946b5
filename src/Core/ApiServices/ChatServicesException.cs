/*
 * An exception type for chat service failures that passes its message, and any inner exception, on
 * to the base type.
 */
using System;
using zenvevan.Core.ApiServices.Base;

namespace zenvevan.Core.ApiServices
{
    public class ChatServicesException : BaseServicesException
    {
        public ChatServicesException(string message) : base(message) { }

        public ChatServicesException(string message, Exception innerException) : base(message, innerException) { }
    }
}

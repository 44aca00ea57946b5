/*
 * Exception for task-service failures, built only from a caller-supplied message and an inner
 * exception.
 */
using System;

namespace zenvevan.Core.ApiServices
{
    public class TaskServicesException : ApplicationException
    {
        public TaskServicesException(string message, Exception innerException): base(message, innerException)
        {
            
        }

    }

}

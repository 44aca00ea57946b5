using System;

namespace zenvevan.Core
{
    /// <summary>
    /// Marks plan-operation failures; its only constructor takes a message and the underlying
    /// cause.
    /// </summary>
    public class PlanServicesException : ApplicationException
    {
        public PlanServicesException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}

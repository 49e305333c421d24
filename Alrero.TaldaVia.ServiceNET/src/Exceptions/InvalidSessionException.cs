using System;

namespace Alrero.Exceptions
{
    /// <summary>
    /// A session token that is unknown, expired or used from another IP address.
    /// </summary>
    public class InvalidSessionException : Exception
    {
        public InvalidSessionException() : base("Invalid Session") { }

        public InvalidSessionException(string message, Exception innerException) : base(message, innerException) { }
    }
}

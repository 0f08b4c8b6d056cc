/*
 * Exception raised for authorization failures, with the three standard constructors.
 */
using System;

namespace DrameTia
{
    public class AuthorizationException : Exception
    {
        public AuthorizationException()
        {
        }

        public AuthorizationException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public AuthorizationException(string message) : base(message)
        {
        }
    }
}

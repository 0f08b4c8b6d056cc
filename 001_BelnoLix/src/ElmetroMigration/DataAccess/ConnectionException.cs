/*
 * Exception raised for connection failures, with the three standard constructors.
 */
using System;

namespace DrameTia
{
    public class ConnectionException : Exception
    {
        public ConnectionException()
        {
        }

        public ConnectionException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public ConnectionException(string message) : base(message)
        {
        }
    }
}

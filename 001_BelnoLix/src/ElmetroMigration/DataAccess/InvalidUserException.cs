/*
 * Exception raised for an invalid user, with the three standard constructors.
 */
using System;

namespace DrameTia
{
    public class InvalidUserException : Exception
    {
        public InvalidUserException()
        {
        }

        public InvalidUserException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public InvalidUserException(string message) : base(message)
        {
        }
    }
}

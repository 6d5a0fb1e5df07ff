/*
 * Defines the program's own application exception, derived directly from Exception rather than
 * System.ApplicationException; both constructors pass their message, and optionally the causing
 * exception, to the base class.
 */
using System;

namespace aFx
{
    public class ApplicationException : Exception
    {
        public ApplicationException(string message)
            : base(message)
        {
        }

        public ApplicationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}

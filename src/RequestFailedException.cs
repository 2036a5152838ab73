/*
 * Declares a serializable exception with the standard constructors; the protected one lets the
 * serialization framework rebuild an instance from SerializationInfo.
 */
using System;
using System.Runtime.Serialization;

namespace AT.Helpers
{
    [Serializable]
    public class RequestFailedException : Exception
    {
        public RequestFailedException()
        {
        }

        public RequestFailedException(string message) : base(message)
        {
        }

        public RequestFailedException(string message, Exception inner) : base(message, inner)
        {
        }

        protected RequestFailedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}

/*
 * Exception for an invalid player ID, with the usual constructor set, including the protected
 * serialization constructor used when the exception is deserialized.
 */
using System;
using System.Runtime.Serialization;

namespace UPlatform
{
    [Serializable]
    public class PlayerIDInvalidException : Exception
    {
        public PlayerIDInvalidException()
        {}

        public PlayerIDInvalidException(string message) : base(message)
        {}

        public PlayerIDInvalidException(string message, Exception inner) : base(message, inner)
        {}

        protected PlayerIDInvalidException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {}
    }
}

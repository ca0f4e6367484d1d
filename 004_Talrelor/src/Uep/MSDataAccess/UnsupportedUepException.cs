/*
 * Exception type that adds no state of its own; its constructors pass the message and inner
 * exception straight to System.Exception.
 */
using System;

namespace Talrelor.Uep.MSDataAccess
{
    [Serializable]
    public class UnsupportedUepException : System.Exception
    {
        public UnsupportedUepException() { }

        public UnsupportedUepException(string message) : base(message) { }

        public UnsupportedUepException(string message, System.Exception inner) : base(message, inner) { }

        /// <summary>
        /// Deserialization constructor, used with [Serializable] to rebuild the exception from
        /// serialized data.
        /// </summary>
        protected UnsupportedUepException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}

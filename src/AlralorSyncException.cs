/*
 * Exception type for this sync client with the four usual constructors, including the protected
 * serialization one that Serializable types need for deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace Alralor.Synchronisation.Client
{
    [Serializable]
    public class AlralorSyncException : Exception
    {
        public AlralorSyncException() { }
        public AlralorSyncException(string message) : base(message) { }
        public AlralorSyncException(string message, Exception inner) : base(message, inner) { }
        protected AlralorSyncException(
          SerializationInfo info,
          StreamingContext context)
            : base(info, context) { }
    }
}

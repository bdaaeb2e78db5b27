/*
 * Defines a serializable exception type that adds no state of its own; each constructor hands its
 * message, inner exception or serialized data straight to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace LorbeNix.Common
{
    [Serializable]
    public class SolbenorMigrateAppException : Exception
    {
        public SolbenorMigrateAppException() { }

        public SolbenorMigrateAppException(string message) : base(message)
        { }

        public SolbenorMigrateAppException(string message, Exception innerException) : base(message, innerException)
        { }

        /// <summary>
        /// Serialization constructor, called when a serialized instance is rebuilt; Exception
        /// restores the message and inner exception from the stored data.
        /// </summary>
        protected SolbenorMigrateAppException(SerializationInfo serializationInfo, StreamingContext streamingContext) : base(serializationInfo, streamingContext)
        { }
    }
}

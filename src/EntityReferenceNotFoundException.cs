/*
 * Defines an exception type that adds no data to Exception and offers the usual constructors plus
 * serialization support.
 */
using System.Runtime.Serialization;

namespace FendaVia.Em2s
{
    using System;

    [Serializable]
    public class EntityReferenceNotFoundException : Exception
    {
        public EntityReferenceNotFoundException()
        {
        }

        public EntityReferenceNotFoundException(string message) : base(message)
        {
        }

        public EntityReferenceNotFoundException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Used during deserialization; only base Exception state is restored, since the class adds
        /// no fields.
        /// </summary>
        protected EntityReferenceNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}

/*
 * A serializable exception type with the standard constructor set and no state beyond what
 * Exception carries, so callers can catch it apart from other errors.
 */
using System;
using System.Runtime.Serialization;
using System.Security;

namespace FendaVia.Em2s.TimeSeries
{
    [Serializable]
    public class TimeSeriesLockException : Exception 
    {
        public TimeSeriesLockException() 
        {
        }

        public TimeSeriesLockException(string message) 
            : base(message) 
        {

        }

        public TimeSeriesLockException(string message, Exception inner) 
            : base(message, inner) 
        {

        }

        /// <summary>
        /// Deserialization constructor; the base restores the message and inner exception, since
        /// this class adds no fields of its own.
        /// </summary>
        [SecuritySafeCritical]
        protected TimeSeriesLockException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}

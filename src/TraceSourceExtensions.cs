using System;
using System.Diagnostics;
using System.Globalization;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Creates trace sources and writes to them.
    /// </summary>
    public static class TraceSourceExtensions
    {
        /// <summary>
        /// Creates the trace source of a type, named after its full name.
        /// </summary>
        /// <typeparam name="T">The type that traces.</typeparam>
        /// <returns>The trace source.</returns>
        public static TraceSource Create<T>()
        {
            return new TraceSource(typeof(T).FullName, SourceLevels.Warning);
        }

        /// <summary>
        /// Writes a verbose message.
        /// </summary>
        /// <param name="traceSource">The trace source.</param>
        /// <param name="format">The message, or its format.</param>
        /// <param name="args">The values of the format.</param>
        public static void TraceVerbose(this TraceSource traceSource, string format, params object[] args)
        {
            Trace(traceSource, TraceEventType.Verbose, format, args);
        }

        /// <summary>
        /// Writes a warning.
        /// </summary>
        /// <param name="traceSource">The trace source.</param>
        /// <param name="format">The message, or its format.</param>
        /// <param name="args">The values of the format.</param>
        public static void TraceWarning(this TraceSource traceSource, string format, params object[] args)
        {
            Trace(traceSource, TraceEventType.Warning, format, args);
        }

        /// <summary>
        /// Writes an exception as an error.
        /// </summary>
        /// <param name="traceSource">The trace source.</param>
        /// <param name="exception">The exception.</param>
        /// <param name="message">A message written before it, or <c>null</c>.</param>
        public static void TraceException(this TraceSource traceSource, Exception exception, string message = null)
        {
            traceSource.TraceException(TraceEventType.Error, exception, message);
        }

        /// <summary>
        /// Writes an exception.
        /// </summary>
        /// <param name="traceSource">The trace source.</param>
        /// <param name="eventType">The level of the event.</param>
        /// <param name="exception">The exception.</param>
        /// <param name="message">A message written before it, or <c>null</c>.</param>
        public static void TraceException(this TraceSource traceSource, TraceEventType eventType, Exception exception, string message = null)
        {
            traceSource.TraceEvent(eventType, 0, message == null ? exception.ToString() : message + Environment.NewLine + exception);
        }

        private static void Trace(TraceSource traceSource, TraceEventType eventType, string format, object[] args)
        {
            if (args == null || args.Length == 0)
            {
                traceSource.TraceEvent(eventType, 0, format);
            }
            else
            {
                traceSource.TraceEvent(eventType, 0, string.Format(CultureInfo.CurrentCulture, format, args));
            }
        }
    }
}

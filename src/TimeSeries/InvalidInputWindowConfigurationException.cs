namespace FendaVia.Em2s.TimeSeries
{
    using System;
    using FendaVia.Em2s;

    /// <summary>
    /// Defines an invalid input window configuration exception.
    /// </summary>
    public sealed class InvalidInputWindowConfigurationException : Exception
    {
        /// <summary>
        /// Thrown when one side of an input window gets both a timespan and a recurring period.
        /// </summary>
        public InvalidInputWindowConfigurationException(string message)
            : base(message)
        {
        }
    }
}

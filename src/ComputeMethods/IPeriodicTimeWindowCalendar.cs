/*
 * Uses a periodic calendar to turn a compute time into the start and end of the input data window
 * for that time.
 */
using System;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.ComputeMethods
{
    public interface IPeriodicTimeWindowCalendar
    {
        public IPeriodicCalendar Calendar { get; }
        public DateTime GetInputDataStartTime(DateTime computeTime);

        public DateTime GetInputDataEndTime(DateTime computeTime);
    }
}

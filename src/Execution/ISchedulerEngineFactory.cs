/*
 * Factory that creates a scheduler engine for a simulation. The interface and its method both
 * carry the same obsolete message, which points to task triggers that queue task instances
 * instead.
 */
using System;

namespace FendaVia.Em2s.Execution
{
    [Obsolete(
        "Do not create and use SchedulerEngine implementation. " +
        "Create implementation of TaskTrigger which allows to queue tasks instance.")]
    public interface ISchedulerEngineFactory
    {
        [Obsolete(
            "Do not create and use SchedulerEngine implementation. " +
            "Create implementation of TaskTrigger which allows to queue tasks instance.")]
        SchedulerEngine Create(Simulation simulation);
    }
}

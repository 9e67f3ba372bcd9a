/*
 * Describes an internal validator that carries a gap filler as its replacement function and
 * registers its inputs.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace FendaVia.Em2s.TimeSeries
{
    internal interface IValidator : ITimeSeriesObject
    {
        IGapFiller ReplacementFunction { get; }

        void InitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesObjectDependencies dependencies);
    }
}

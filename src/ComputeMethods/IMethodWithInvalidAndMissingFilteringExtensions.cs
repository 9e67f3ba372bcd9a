/*
 * Keeps each sample unless the method's flags exclude it, so ignored missing or ignored invalid
 * samples are dropped lazily and the rest keep their input order.
 */
using System.Collections.Generic;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.ComputeMethods;

public static class IMethodWithInvalidAndMissingFilteringExtensions
{
    public static IEnumerable<DataSample<T>> FilterInvalidOrMissingSamples<T>(this IMethodWithInvalidAndMissingFiltering method, IEnumerable<DataSample<T>>? samples)
    {
        // A null sequence yields nothing.
        if (samples == null)
        {
            yield break;
        }

        foreach (var sample in samples)
        {
            if (method.MustTakeInvalidOrMissingSample(sample))
            {
                yield return sample;
            }
        }
    }

    public static bool MustTakeInvalidOrMissingSample<T>(this IMethodWithInvalidAndMissingFiltering method, DataSample<T> sample)
    {
        if (method.IgnoreMissingValues && sample.IsMissing)
        {
            return false;
        }

        // With both flags false every sample is kept; a sample that is both missing and invalid is
        // dropped if either flag is set.
        return !(method.IgnoreInvalidValues && !sample.IsValid);
    }
}

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Runs work in parallel with the default options of the platform.
    /// </summary>
    public static class ParallelHelper
    {
        /// <summary>
        /// Gets the default maximum degree of parallelism: the number of processors.
        /// </summary>
        /// <returns>The maximum degree of parallelism.</returns>
        public static int GetDefaultMaxDegreeOfParallelism()
        {
            return Environment.ProcessorCount;
        }

        /// <summary>
        /// Gets new parallel options with the default maximum degree of parallelism.
        /// </summary>
        /// <returns>The options.</returns>
        public static ParallelOptions GetDefaultOptions()
        {
            return new ParallelOptions { MaxDegreeOfParallelism = GetDefaultMaxDegreeOfParallelism() };
        }

        /// <summary>
        /// Computes a result for each item in parallel.
        /// </summary>
        /// <typeparam name="TSource">The type of the items.</typeparam>
        /// <typeparam name="TResult">The type of the results.</typeparam>
        /// <param name="source">The items.</param>
        /// <param name="options">The parallel options.</param>
        /// <param name="selector">The computation of one item.</param>
        /// <returns>The results, in the order of the items.</returns>
        public static IReadOnlyList<TResult> ForEach<TSource, TResult>(IEnumerable<TSource> source, ParallelOptions options, Func<TSource, TResult> selector)
        {
            var items = source.ToList();
            var results = new TResult[items.Count];
            Parallel.For(0, items.Count, options, i => results[i] = selector(items[i]));
            return results;
        }
    }
}

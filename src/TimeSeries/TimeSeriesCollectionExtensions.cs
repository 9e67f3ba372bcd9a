/*
 * Turns a read-only list into an array, reusing the list itself when it already is one.
 */
using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Em2s.TimeSeries
{
    internal static class TimeSeriesCollectionExtensions
    {
        public static T[] WrapToArray<T>(this IReadOnlyList<T> list)
        {
            ValidationHelper.IsNotNull(list, nameof(list));

            // If it is an array:
            if (list is T[] arr)
            {
                // No copy is made, so writes to the result change the caller's array.
                return arr;
            }

            return list.ToArray();
        }
        
    }
}

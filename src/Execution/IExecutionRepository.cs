/*
 * Fills a set of objects with stored data and saves a set of objects.
 */
using System.Collections.Generic;

namespace FendaVia.Em2s.Execution
{
    public interface IExecutionRepository
    {
        void Fill(IEnumerable<IObjectBase> objects);
        void Save(IEnumerable<IObjectBase> objects);
    }
}

/*
 * Reads a stream into a read-only list of T within an acquisition context.
 */
using System.Collections.Generic;
using System.IO;

namespace FendaVia.Em2s.Execution
{
    public interface IFileReader<T>
    {
        IReadOnlyList<T> Read(Stream content, IAcquisitionContextBase context);
    }
}

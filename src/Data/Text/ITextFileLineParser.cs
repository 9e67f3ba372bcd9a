/*
 * Turns one data record from a text file into a T within an acquisition context.
 */
using FendaVia.Em2s.Execution;
using System.Data;

namespace FendaVia.Em2s.Data.Text
{
    public interface ITextFileLineParser<T>
    {
        T Parse(IDataRecord line, IAcquisitionContextBase context);
    }
}

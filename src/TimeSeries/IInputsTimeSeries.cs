using System.Collections.ObjectModel;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Represent an input collection of <see cref="IInputTimeSeries"/> of <see cref="ScalarTimeSeries"/> type. 
    /// </summary>
    internal interface IInputsTimeSeries
    {
        /// <summary>
        /// Gets the collection of <see cref="IInputTimeSeries"/>.
        /// </summary>
        ReadOnlyCollection<IInputTimeSeries> Inputs { get; }
    }
}

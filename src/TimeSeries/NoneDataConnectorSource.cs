using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Provides the functionnality for "none" data connector source.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [DataContract(Namespace = Em2sConstants.Em2sXmlNamespace)]
    [LocalizableDisplayName(typeof(TimeSeriesResources), "NoneDataConnectorSource")]
    public class NoneDataConnectorSource : TimeSeriesSource<double>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NoneDataConnectorSource"/> class.
        /// </summary>
        public NoneDataConnectorSource()
        {
        }
    }
}

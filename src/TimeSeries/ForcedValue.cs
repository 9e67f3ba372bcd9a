using System.Runtime.Serialization;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Represents a value that is forced.
    /// </summary>
    /// <typeparam name="T">The type of the value.</typeparam>
    [DataContract(Name = "ForcedValueOf{0}",
        Namespace = Em2sConstants.Em2sXmlNamespace)]
    public sealed class ForcedValue<T>
    {
        [DataMember(Name = "Value")]
        private T value;

        /// <summary>
        /// Wraps the value so a null wrapper means "not forced"; forcing default(T) stays distinct
        /// from forcing nothing.
        /// </summary>
        public ForcedValue(T value)
        {
            this.value = value;
        }

        public T Value => value;
    }
}

using System.Runtime.Serialization;

namespace FendaVia.Em2s
{
    /// <summary>
    /// A value that may be missing, with an explicit form in serialized data.
    /// </summary>
    /// <typeparam name="T">The type of the value.</typeparam>
    [DataContract(Name = "WcfNullableOf{0}", Namespace = Em2sConstants.Em2sXmlNamespace)]
    public sealed class WcfNullable<T>
        where T : struct
    {
        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        [DataMember]
        public T Value { get; set; }

        /// <summary>
        /// Gives a nullable value as a <see cref="WcfNullable{T}"/>.
        /// </summary>
        /// <param name="value">The value.</param>
        public static explicit operator WcfNullable<T>(T? value)
        {
            return value.HasValue ? new WcfNullable<T> { Value = value.Value } : null;
        }

        /// <summary>
        /// Gives a <see cref="WcfNullable{T}"/> as a nullable value.
        /// </summary>
        /// <param name="value">The value.</param>
        public static explicit operator T?(WcfNullable<T> value)
        {
            return value?.Value;
        }
    }
}

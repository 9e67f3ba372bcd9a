namespace FendaVia.Em2s.Data.Text
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;
    using System.Security;

    /// <summary>
    /// Text file line parser exception.
    /// </summary>
    [SuppressMessage("BEH", "BEH0005", Justification = "No state here (as of now) so differing methods of initialization are required.")]
    [Serializable]
    public class TextFileLineParserException : Exception
    {
        /// <summary>
        /// The line number where this exception occurred.
        /// </summary>
        private int lineNumber;

        /// <summary>
        /// Initializes a new instance of the <see cref="TextFileLineParserException" /> class.
        /// </summary>
        public TextFileLineParserException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextFileLineParserException" /> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public TextFileLineParserException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextFileLineParserException" /> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="inner">The inner exception.</param>
        public TextFileLineParserException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextFileLineParserException" /> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="lineNumber">The line number.</param>
        public TextFileLineParserException(string message, int lineNumber)
            : this(StringHelper.FormatCurrentUICulture(TextResources.TextFileLineParserExceptionMessage, message, lineNumber))
        {
            // The chained constructor has already formatted the message before this check runs, so
            // a null or blank reason is only rejected afterwards.
            ValidationHelper.IsNotNullOrWhiteSpace(message, nameof(message));
            ValidationHelper.IsGreaterOrEqualThan(lineNumber, 0);

            // The constructors that take no line number leave this field at 0, so LineNumber reads
            // 0 for those instances.
            this.lineNumber = lineNumber;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextFileLineParserException" /> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        /// <param name="lineNumber">The line number.</param>
        public TextFileLineParserException(string message, Exception innerException, int lineNumber)
            : this(StringHelper.FormatCurrentUICulture(TextResources.TextFileLineParserExceptionMessage, message, lineNumber), innerException)
        {
            ValidationHelper.IsNotNullOrWhiteSpace(message, nameof(message));
            // The line number is also embedded in the message text, which is formatted with the
            // current UI culture, so this value and the message always agree.
            ValidationHelper.IsGreaterOrEqualThan(lineNumber, 1);

            this.lineNumber = lineNumber;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextFileLineParserException"/> class.
        /// </summary>
        /// <param name="info">
        /// The <see cref="T:System.Runtime.Serialization.SerializationInfo"></see> that holds the serialized object data about the exception being thrown.
        /// </param>
        /// <param name="context">
        /// The <see cref="T:System.Runtime.Serialization.StreamingContext"></see> that contains contextual information about the source or destination.
        /// </param>
        /// <exception cref="ArgumentNullException">The <paramref name="info"/> parameter is null.</exception>
        /// <exception cref="SerializationException">The class name is null or <see cref="P:System.Exception.HResult"></see> is zero (0).</exception>
        [SuppressMessage("Minor Code Smell", "S3925:\"ISerializable\" should be implemented correctly", Justification = "Formatter is implemented correctly")]
        [SecuritySafeCritical]
        protected TextFileLineParserException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The base constructor has already read the standard exception fields from info by
            // this point.
            ValidationHelper.IsNotNull(info, nameof(info));

            // The key must match the one written in GetObjectData; a missing key makes
            // deserialization throw.
            this.lineNumber = info.GetInt32("lineNumber");
        }

        /// <summary>
        /// Gets the line number where this exception occurred.
        /// </summary>
        /// <value>The line number where this exception occurred.</value>
        public int LineNumber => this.lineNumber;

        /// <summary>
        /// When overridden in a derived class, sets the <see cref="T:System.Runtime.Serialization.SerializationInfo" /> with information about the exception.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo" /> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext" /> that contains contextual information about the source or destination.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Calling the base first stores the message, inner exception and other standard
            // fields; without it they would be lost on deserialization.
            base.GetObjectData(info, context);
            // The key must stay identical to the one read in the serialization constructor.
            info.AddValue("lineNumber", this.lineNumber);
        }
    }
}

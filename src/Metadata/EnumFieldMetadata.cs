namespace FendaVia.Em2s.Metadata
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Reflection;

    /// <summary>
    /// Metadata for an enum field.
    /// </summary>
    public sealed class EnumFieldMetadata : MemberMetadata
    {
        #region Fields

        /// <summary>
        /// The value of this field.
        /// </summary>
        private readonly object value;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates an instance of <see cref="EnumFieldMetadata" />.
        /// </summary>
        /// <param name="model">Model from which to create a member.</param>
        /// <param name="field">Field from which to create a member.</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="model"/>' is <c>null</c>.</exception>
        internal EnumFieldMetadata(ModelMetadata model, FieldInfo field)
            : base(model, field, field.FieldType)
        {
            ValidationHelper.IsNotNull(model, "model");
            ValidationHelper.IsNotNull(field, "field");
            // Enum fields are static, so the value is read once with a null instance and cached.
            this.value = field.GetValue(null);
        }

        #endregion

        #region Method overrides

        /// <summary>
        /// Returns the value of this member from a specified instance.
        /// </summary>
        /// <param name="obj">Instance from which to get the value of this member.</param>
        /// <returns>Value of this member or <c>null</c> if not available.</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Instance is also optional; Assert too slows the execution.")]
        public override object GetValue(object obj)
        {
            // The argument is ignored because the value comes from the static field read in the
            // constructor.
            return this.value;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void SetValue(object obj, object value)
        {
            // Enum values are fixed at compile time, so writing one is always refused.
            throw new NotSupportedException(MetadataResources.UnableToChangeEnumFieldValue);
        }

        #endregion
    }
}

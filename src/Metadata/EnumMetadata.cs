/*
 * Builds metadata for an enum type. The constructor reads the display name from the CLR type's
 * attributes. GetMembers hands the type's public static fields to the base class, and Initialize
 * then keeps the members that came out as EnumFieldMetadata in Fields. Fields stays null until
 * Initialize has run.
 */
namespace FendaVia.Em2s.Metadata
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    /// Metadata for an enum type.
    /// </summary>
    public sealed class EnumMetadata : TypeMetadataBase, IDisplayableName
    {
        private ReadOnlyCollection<EnumFieldMetadata> fields;
        private LocalizableString displayName;

        internal EnumMetadata(Type clrType)
            : base(clrType)
        {
            ValidationHelper.IsNotNull(clrType, "clrType");

            this.displayName = AttributeHelper.GetDisplayName(clrType);
        }

        #region IDisplayableName implementation

        public LocalizableString DisplayName
        {
            get { return displayName; }
        }

        #endregion

        #region Public properties

        /// <summary>
        /// The enum fields.
        /// </summary>
        public ReadOnlyCollection<EnumFieldMetadata> Fields
        {
            get
            {
                return this.fields;
            }
        }

        #endregion

        #region Internal methods

        internal override IEnumerable<MemberInfo> GetMembers()
        {
            return ClrType.GetFields(BindingFlags.Static | BindingFlags.Public);
        }

        internal override void Initialize(ModelMetadata model)
        {
            base.Initialize(model);

            // OfType drops any member that is not an enum field, and ToArray takes a snapshot, so
            // the collection does not change with Members afterwards.
            this.fields = new ReadOnlyCollection<EnumFieldMetadata>(Members.OfType<EnumFieldMetadata>().ToArray());
        }

        internal override void ApplyClientMetadata(ClientTypeMetadataBase clientMetadata)
        {
            base.ApplyClientMetadata(clientMetadata);
            // The cast throws InvalidCastException unless the client metadata is a
            // ClientEnumMetadata. The client's display name replaces the one read from attributes,
            // even when it is null.
            this.displayName = ((ClientEnumMetadata)clientMetadata).DisplayName;
        }

        #endregion
    }
}

namespace FendaVia.Em2s.Metadata
{
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// Metadata for a field or a property.
    /// </summary>
    [DataContract(Namespace = "http://schemas.example/em2s/1.0.0")]
    public sealed class ClientMemberMetadata
    {
        #region Fields

        /// <summary>
        /// The member tags.
        /// </summary>
        [DataMember(Name = "Tags")]
        public string[] Tags { get; private set; }

        /// <summary>
        /// Serialized as is, with no conversion in the callbacks below, unlike the display name.
        /// </summary>
        [DataMember(Name = "DataMemberName")]
        private string dataMemberName;

        /// <summary>
        /// The localized, displayable name of the member.
        /// </summary>
        [DataMember(Name = "DisplayName")]
        private string displayName;

        /// <summary>
        /// Displayable name - human readable string.
        /// </summary>
        private LocalizableString localizableDisplayName;

        #endregion // Fields

        #region Constructor
        /// <summary>
        /// Creates an instance of <see cref="ClientMemberMetadata"/> using specific values.
        /// </summary>
        /// <param name="displayName">Displayable name of the property. If <c>null</c> property name will be used.</param>
        /// <param name="dataMemberName">Backing field name. If <c>null</c> name will be used.</param>
        /// <param name="tags">member tags.</param>
        public ClientMemberMetadata(string displayName, string dataMemberName, string[] tags)
        {
            // Tags are stored without copying or null filtering, so the caller's array is shared.
            this.displayName = displayName;
            this.localizableDisplayName = LocalizableString.FromString(displayName);
            this.Tags = tags;
            this.dataMemberName = dataMemberName;
        }

        internal ClientMemberMetadata(MemberMetadata memberMetadata)
        {
            ValidationHelper.IsNotNull(memberMetadata, "memberMetadata");

            // The wire display string is left null here and filled only by OnSerializing.
            this.dataMemberName = memberMetadata.DataMemberName;
            this.localizableDisplayName = memberMetadata.DisplayName;
            this.Tags = memberMetadata.Tags.ToArray();
        }

        #endregion // Constructor

        #region Properties

        /// <summary>
        /// The field/property "member" data contract name. If <c>null</c> name will be used.
        /// </summary>
        public string DataMemberName
        {
            get { return this.dataMemberName; }
        }

        /// <summary>
        /// The displayable name of the member.
        /// </summary>
        public LocalizableString DisplayName
        {
            get { return this.localizableDisplayName; }
        }

        #endregion

        #region Serialization Callbacks

        /// <summary>
        /// Pack respresentation object before serializing the object.
        /// </summary>
        [OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            // Copies the current localized text into the serialized field just before writing.
            this.displayName = this.localizableDisplayName.Value;
        }

        /// <summary>
        /// Release respresentation object after serializing the object.
        /// </summary>
        [OnSerialized]
        private void OnSerialized(StreamingContext context)
        {
            // Clears the wire copy after writing so only the localizable name remains.
            this.displayName = null;
        }

        /// <summary>
        /// Unpack the object after deserializing it.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // Rebuilds the localizable name from the received string, then discards the string.
            this.localizableDisplayName = LocalizableString.FromString(this.displayName);
            this.displayName = null;
        }
        #endregion
    }
}

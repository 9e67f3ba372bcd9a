namespace FendaVia.Em2s.Metadata
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Client, serialization representation of <see cref="TypeMetadata"/>.
    /// </summary>
    [DataContract(Namespace = "http://schemas.example/em2s/1.0.0")]
    public sealed class ClientTypeMetadata : ClientTypeMetadataBase
    {
        /// <summary>
        /// The localized, displayable name of the type. If <c>null</c> class name will be used. It can also
        /// be used to override how enum types are exported.
        /// </summary>
        [DataMember(Name = "DisplayName")]
        private string displayName;

        /// <summary>
        /// Displayable name - human readable string.
        /// </summary>
        private LocalizableString localizableDisplayName;

        /// <summary>
        /// Creates an instance of <see cref="ClientTypeMetadata"/> using specific values.
        /// </summary>
        /// <param name="dataContractName">Contract object name.</param>
        /// <param name="dataContractNamespace">Contract object namespace.</param>
        /// <param name="isAutomaticRegistration">If true auto-registration is enabled.</param>
        /// <param name="members">Type members.</param>
        /// <param name="tags">Type tags.</param>
        /// <param name="displayName">The localized, displayable name of the type. If <c>null</c> class name will be used. It can also
        /// be used to override how enum types are exported.</param>
        public ClientTypeMetadata(string dataContractName, string dataContractNamespace, bool isAutomaticRegistration, ClientMemberMetadata[] members, string[] tags, string displayName)
            : base(dataContractName, dataContractNamespace, isAutomaticRegistration, members, tags)
        {
            // The string field is the wire form; the LocalizableString is what the rest of the
            // code reads.
            this.displayName = displayName;
            this.localizableDisplayName = LocalizableString.FromString(displayName);
        }

        /// <summary>
        /// Creates an instance of <see cref="ClientTypeMetadata"/> based on <see cref="TypeMetadata"/>
        /// </summary>
        /// <param name="typeMetadata"></param>
        internal ClientTypeMetadata(TypeMetadata typeMetadata)
            : base(typeMetadata)
        {
            ValidationHelper.IsNotNull(typeMetadata, "typeMetadata");

            // Only the localizable name is kept here; the wire string stays null until
            // OnSerializing fills it.
            this.localizableDisplayName = typeMetadata.DisplayName;
        }

        /// <summary>
        /// The displayable name of the type. If <c>null</c> class name will be used.
        /// </summary>
        public LocalizableString DisplayName
        {
            get
            {
                return this.localizableDisplayName;
            }
        }

        #region Serialization Callbacks

        /// <summary>
        /// Pack respresentation object before serializing the object.
        /// </summary>
        [OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            // Copies the current localized text into the serialized field just before writing, so
            // the culture in effect at serialization decides the exported name.
            this.displayName = this.localizableDisplayName.Value;
        }

        /// <summary>
        /// Release respresentation object after serializing the object.
        /// </summary>
        [OnSerialized]
        private void OnSerialized(StreamingContext context)
        {
            // Clears the wire copy once written so it cannot go stale against the localizable
            // name.
            this.displayName = null;
        }

        /// <summary>
        /// Unpack the object after deserializing it.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // Rebuilds the localizable name from the received string, then drops the string so
            // only one representation is held.
            this.localizableDisplayName = LocalizableString.FromString(this.displayName);
            this.displayName = null;
        }
        #endregion
    }
}

namespace FendaVia.Em2s.Metadata
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// Base client class for information exchange system.
    /// </summary>
    [KnownType(typeof(ClientTypeMetadata))]
    [KnownType(typeof(ClientInterfaceMetadata))]
    [KnownType(typeof(ClientEnumMetadata))]
    [DataContract(Namespace = "http://schemas.example/em2s/1.0.0")]
    public abstract class ClientTypeMetadataBase
    {
        /// <summary>
        /// The explicit data contract name of the message in XML. If <c>null</c> class name will be used.
        /// </summary>
        [DataMember(Name = "DataContractName")]
        private string dataContractName;

        /// <summary>
        /// The data contract namespace of the type.
        /// </summary>
        [DataMember(Name = "DataContractNamespace")]
        private string dataContractNamespace;

        /// <summary>
        /// If true the type will be able to be auto-registered
        /// when used in messages.
        /// </summary>
        [DataMember(Name = "IsAutomaticRegistration")]
        private bool isAutomaticRegistration;

        /// <summary>
        /// See <see cref="Members" />.
        /// </summary>
        [DataMember(Name = "Members")]
        private ClientMemberMetadata[] members;
        /// <summary>
        /// See <see cref="Tags" />.
        /// </summary>
        [DataMember(Name = "Tags")]
        private string[] tags;

        /// <summary>
        /// See <see cref="Members" />.
        /// </summary>
        private ReadOnlyCollection<ClientMemberMetadata> membersCollection;

        /// <summary>
        /// Creates an instance of <see cref="ClientTypeMetadataBase"/> using <see cref="TypeMetadataBase"/> class.
        /// </summary>
        /// <param name="typeMetadata">Typemetadata.</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="typeMetadata"/> is <c>null</c>.</exception>
        internal ClientTypeMetadataBase(TypeMetadataBase typeMetadata)
        {
            // Every field below reads from typeMetadata, so a null must be rejected before any of
            // them runs.
            ValidationHelper.IsNotNull(typeMetadata, "typeMetadata");

            this.dataContractName = typeMetadata.DataContractName;
            this.dataContractNamespace = typeMetadata.DataContractNamespace;
            this.isAutomaticRegistration = typeMetadata.IsAutomaticRegistration;
            // Members without client metadata are dropped, so the client list can be shorter than
            // the source member list.
            this.members = typeMetadata.Members.Select(p => p.ClientMetadata).Where(p => p != null).ToArray();
            // The read-only wrapper shares the array rather than copying it; the array must not be
            // replaced without rebuilding the wrapper.
            this.membersCollection = new ReadOnlyCollection<ClientMemberMetadata>(this.members);
            this.tags = typeMetadata.Tags.ToArray();
            this.Tags = new ReadOnlyCollection<string>(this.tags);
        }

        /// <summary>
        /// Creates an instance of <see cref="ClientTypeMetadataBase"/> using provided values.
        /// </summary>
        /// <param name="dataContractName">Contract object name.</param>
        /// <param name="dataContractNamespace">Contract object namespace.</param>
        /// <param name="isAutomaticRegistration">If true auto-registration is enabled.</param>
        /// <param name="members">Type members.</param>
        /// <param name="tags">Type tags.</param>
        protected ClientTypeMetadataBase(string dataContractName, string dataContractNamespace, bool isAutomaticRegistration, ClientMemberMetadata[] members, string[] tags)
        {
            this.dataContractName = dataContractName;
            this.dataContractNamespace = dataContractNamespace;
            this.isAutomaticRegistration = isAutomaticRegistration;
            // Null entries are removed here; a null members or tags array itself would throw in
            // Where.
            this.members = members.Where(p => p != null).ToArray();
            this.membersCollection = new ReadOnlyCollection<ClientMemberMetadata>(this.members);
            this.tags = tags.Where(p => p != null).ToArray();
            this.Tags = new ReadOnlyCollection<string>(this.tags);
        }

        /// <summary>
        /// The explicit data contract name of the message in XML. If <c>null</c> class name will be used.
        /// </summary>
        public string DataContractName
        {
            get { return this.dataContractName; }
        }

        /// <summary>
        /// The data contract namespace of the type.
        /// </summary>
        public string DataContractNamespace
        {
            get { return this.dataContractNamespace; }
        }

        /// <summary>
        /// If <code>true</code> the type will be automatically registered
        /// when a message contains this type.
        /// </summary>
        public bool IsAutomaticRegistration
        {
            get { return this.isAutomaticRegistration; }
        }

        /// <summary>
        /// The type members.
        /// </summary>
        public ReadOnlyCollection<ClientMemberMetadata> Members
        {
            get { return this.membersCollection; }
        }
        /// <summary>
        /// The type tags.
        /// </summary>
        public ReadOnlyCollection<string> Tags
        {
            get; private set;
        }

        /// <summary>
        /// Creates an instance of <see cref="ClientTypeMetadataBase"/> based on <see cref="TypeMetadataBase"/>.
        /// </summary>
        /// <param name="typeMetadata">Type metadata from which to create a client type metadata.</param>
        /// <returns>Client type metadata.</returns>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="typeMetadata"/> is <c>null</c>.</exception>
        internal static ClientTypeMetadataBase Create(TypeMetadataBase typeMetadata)
        {
            ValidationHelper.IsNotNull(typeMetadata, "typeMetadata");

            // Interface and enum metadata get their own client types; the order of the checks only
            // matters if a type could match both.
            InterfaceMetadata interfaceMetadata = typeMetadata as InterfaceMetadata;
            if (interfaceMetadata != null)
            {
                return new ClientInterfaceMetadata(interfaceMetadata);
            }

            EnumMetadata enumMetadata = typeMetadata as EnumMetadata;
            if (enumMetadata != null)
            {
                return new ClientEnumMetadata(enumMetadata);
            }

            // Anything that is neither interface nor enum is cast to TypeMetadata, so another
            // TypeMetadataBase subclass would throw InvalidCastException here.
            return new ClientTypeMetadata((TypeMetadata)typeMetadata);
        }

        /// <summary>
        /// Unpack the object after deserializing it.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // The data contract serializer does not run constructors, so the read-only wrappers do
            // not exist after deserialization and must be built here.
            if(this.members == null)
            {
                // Handle null-valued "Members" element
                this.members = [];
            }

            // Rebuilt after the null check so Members is never null, even when the message carried
            // no Members element.
            this.membersCollection = new ReadOnlyCollection<ClientMemberMetadata>(this.members);

            if (this.tags == null)
            {
                // Handle null-valued "Tags" element
                this.tags = [];
            }

            // Same for Tags: an absent or null element becomes an empty collection.
            this.Tags = new ReadOnlyCollection<string>(this.tags);
        }
    }
}

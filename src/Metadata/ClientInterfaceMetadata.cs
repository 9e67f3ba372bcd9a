namespace FendaVia.Em2s.Metadata
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Client, serialization representation of <see cref="InterfaceMetadata"/>.
    /// </summary>
    [DataContract(Namespace = "http://schemas.example/em2s/1.0.0")]
    public sealed class ClientInterfaceMetadata : ClientTypeMetadataBase
    {
        /// <summary>
        /// Creates an instance of <see cref="ClientInterfaceMetadata"/> using specific values.
        /// </summary>
        /// <param name="dataContractName">Contract object name.</param>
        /// <param name="dataContractNamespace">Contract object namespace.</param>
        /// <param name="isAutomaticRegistration">If true auto-registration is enabled.</param>
        /// <param name="members">Type members.</param>
        /// <param name="tags">Type tags.</param>
        public ClientInterfaceMetadata(string dataContractName, string dataContractNamespace, bool isAutomaticRegistration, ClientMemberMetadata[] members, string[] tags)
            : base(dataContractName, dataContractNamespace, isAutomaticRegistration, members, tags)
        { }

        /// <summary>
        /// Creates an instance of <see cref="ClientInterfaceMetadata"/> based on an <see cref="InterfaceMetadata"/> object.
        /// </summary>
        /// <param name="interfaceMetadata">Interface metadata.</param>
        internal ClientInterfaceMetadata(InterfaceMetadata interfaceMetadata)
            : base(interfaceMetadata)
        {
            // Runs after the base constructor, which already rejects null, so this check never
            // fails on its own.
            ValidationHelper.IsNotNull(interfaceMetadata, "interfaceMetadata");
        }
    }
}

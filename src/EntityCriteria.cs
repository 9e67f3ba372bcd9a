using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace FendaVia.Em2s;

/// <summary>
/// Utilizado para procurar entidades cujas propriedades respeitem os critérios especificados.
/// </summary>
[DataContract(Namespace = Em2sConstants.Em2sXmlNamespace)]
public sealed class EntityCriteria
{
    /// <summary>
    /// Coleção de critérios sobre as propriedades.
    /// </summary>
    private EntityPropertyCriteriaCollection properties;

    /// <summary>
    /// Coleção dos tipos (nomes do DataContract) das propriedades para o qual o critério se aplicará.
    /// </summary>
    private EntityTypeCriteriaCollection types;

    /// <summary>
    /// Identidade da versão onde o objeto foi criado, de quem é filho ou de quem foi eliminado.
    /// </summary>
    private int? versionId;

    /// <summary>
    /// Identidade da entidade a pesquisar
    /// </summary>
    private Guid? entityId;

    /// <summary>
    /// Identidade da referência da entidade a pesquisar
    /// </summary>
    private Guid? referenceId;

    /// <summary>
    /// Initializes a new instance of the <see cref="EntityCriteria" /> class.
    /// </summary>
    public EntityCriteria()
    {
        // Both collections exist from construction on, so Types and Properties never return null
        // and callers add to them directly.
        this.properties = new EntityPropertyCriteriaCollection();
        this.types = new EntityTypeCriteriaCollection();
    }

    /// <summary>
    /// Obtém os tipos (nomes do DataContract) das propriedades para o qual o critério se aplicará.
    /// </summary>
    public EntityTypeCriteriaCollection Types => this.types;

    /// <summary>
    /// Utilize a propriedade Types.
    /// </summary>
    [DataMember]
    [Obsolete("Use the Types property instead")]
    public Collection<string> DataContractFullNames => this.types;

    /// <summary>
    /// Obtém ou define o critério relativo ao pai da entidade.
    /// </summary>
    /// <value>O critério relativo ao pai da entidade.</value>
    [DataMember]
    public EntityParentCriteria ParentCriteria { get; set; }

    /// <summary>
    /// Identidade da versão onde o objeto foi criado, de quem é filho ou de quem foi eliminado.
    /// Se for <c>null</c>, pesquisa em todas as versões.
    /// </summary>
    [DataMember]
    public int? VersionId
    {
        get => this.versionId;
        set
        {
            // The check runs on the incoming value; a null version passes straight through and
            // means the search spans all versions.
            ValidationHelper.IsValidId(value, nameof(value));
            this.versionId = value;
        }
    }

    /// <summary>
    /// Obtém os critérios sobre as propriedades.
    /// Só serão avaliados se a coleção <see cref="Types"/> não for vazia.
    /// </summary>
    [DataMember]
    public Collection<EntityPropertyCriteria> Properties => this.properties;

    /// <summary>
    /// Obtém ou define o identificador da entidade a pesquisar.
    /// </summary>
    [DataMember]
    public Guid? EntityId
    {
        get => this.entityId;

        set
        {
            // Null clears the entity filter; a non-null identifier is checked by IsValidId before
            // it is stored.
            ValidationHelper.IsValidId(value, nameof(value));
            this.entityId = value;
        }
    }

    /// <summary>
    /// Obtém ou define o identificador da referência da entidade a pesquisar
    /// </summary>
    [DataMember]
    public Guid? ReferenceId
    {
        get => this.referenceId;

        set
        {
            ValidationHelper.IsValidId(value, nameof(value));
            this.referenceId = value;
        }
    }

    /// <summary>
    /// Obtém ou define se as referências das propriedades do tipo <see cref="EntityReference"/> preencherão a informação adicional (posição na hierarquia).
    /// </summary>
    [DataMember]
    public bool IncludeEntityReferencesInformation { get; set; }

    /// <summary>
    /// Obtém ou define se as referências das propriedades do tipo <see cref="EntityReference"/> preencherão a informação adicional do tipo <see cref="EntityReferenceAdditionalInformation"/> (listas de valores).
    /// </summary>
    [DataMember]
    public bool IncludeEntityReferencesAdditionalInformation { get; set; }
        
    /// <summary>
    /// Executado durante o processo de desserialização.
    /// </summary>
    /// <param name="context">The context.</param>
    [OnDeserializing]
    private void OnDeserializing(StreamingContext context)
    {
        // DataContractSerializer does not run constructors, so the collections must be created
        // here before members are read; without this the get-only Properties and
        // DataContractFullNames members would be null when the serializer fills them.
        this.properties = new EntityPropertyCriteriaCollection();
        this.types = new EntityTypeCriteriaCollection();
    }
}

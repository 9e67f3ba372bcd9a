using System;
using System.Runtime.Serialization;

namespace FendaVia.Em2s;

/// <summary>
/// Utilizado para procurar entidades cujas propriedades respeitem os critérios especificados.
/// </summary>
[DataContract(Namespace = Em2sConstants.Em2sXmlNamespace)]
public class EntityParentCriteria
{
    /// <summary>
    /// Inicializa uma nova instância da classe <see cref="EntityParentCriteria"/>.
    /// </summary>
    public EntityParentCriteria()
    {
    }

    /// <summary>
    /// Obtém ou define o identificador do parent... se vazio, pesquisa por filhos diretos de qualquer entidade..
    /// </summary>
    [DataMember]
    public Guid? ParentId { get; set; }
}

using System;
using FendaVia.Em2s.Collections;
using FendaVia.Em2s.Metadata;

namespace FendaVia.Em2s;

/// <summary>
/// Representa uma coleção de tipos de entidade.
/// </summary>
public sealed class EntityTypeCriteriaCollection : NonNullItemCollection<string>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="EntityTypeCriteriaCollection"/> class.
    /// </summary>
    internal EntityTypeCriteriaCollection()
    {
    }

    /// <summary>
    /// Adiciona um tipo a esta coleção de tipos.
    /// </summary>
    /// <param name="type">O tipo a adicionar.</param>
    public void Add(Type type)
    {
        ValidationHelper.IsNotNull(type, nameof(type));

        // Types are stored by data contract full name. A type with no data contract cannot be
        // matched, so it is rejected.
        var dataContractFullName = MetadataHelper.GetDataContractFullName(type);
        if (dataContractFullName == null)
        {
            throw new ArgumentException(StringHelper.FormatCurrentCulture(EntitiesResources.NoDataContract, type));
        }

        base.Add(dataContractFullName);
    }
}

/*
 * Model metadata. It lists the known type metadata and gives localized display names for types,
 * reflected properties and enum values. It also finds property metadata, finds type metadata by
 * CLR type or data-contract full name, and widens a set of types to include their child types.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;

namespace FendaVia.Em2s.Metadata
{
    public interface IModelMetadata
    {
        ReadOnlyCollection<TypeMetadataBase> Types { get; }

        LocalizableString GetDisplayName(Type type);
        LocalizableString GetDisplayName(PropertyInfo property);
        PropertyMetadata GetProperty(PropertyInfo property);

        LocalizableString GetDisplayName(Enum enumValue);

        TypeMetadataBase GetTypeMetadata(Type clrType);
        TypeMetadataBase GetTypeMetadata(string dataContractFullName);

        IEnumerable<Type> GetTypesAndTheirChildren(IEnumerable<Type> types);
    }
}

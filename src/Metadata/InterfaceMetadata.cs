/*
 * Models a CLR interface and the interfaces it inherits. The constructor rejects non-interface
 * types. Initialize, called by the model after the type is registered, registers each inherited
 * interface, adds it to BaseTypes, and adds this interface to that base's DerivedTypes, which the
 * model walks to find subtypes.
 */
namespace FendaVia.Em2s.Metadata;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

public sealed class InterfaceMetadata : TypeMetadataBase
{
    private readonly IList<InterfaceMetadata> baseTypes;
    private readonly ReadOnlyCollection<InterfaceMetadata> baseTypesCollection;

    public InterfaceMetadata(Type clrType) : base(clrType)
    {
        ValidationHelper.IsNotNull(clrType, nameof(clrType));
        ValidationHelper.IsTrue<ArgumentException>(clrType.IsInterface, nameof(clrType.IsInterface));
        this.baseTypes = new List<InterfaceMetadata>();
        this.baseTypesCollection = new ReadOnlyCollection<InterfaceMetadata>(this.baseTypes);
    }

    public ReadOnlyCollection<InterfaceMetadata> BaseTypes => this.baseTypesCollection;

    internal override void Initialize(ModelMetadata model)
    {
        base.Initialize(model);

        // GetInterfaces also returns indirectly inherited interfaces, so BaseTypes is flat;
        // sorting by simple name gives a stable order.
        foreach (var baseType in this.ClrType.GetInterfaces().OrderBy(i => i.Name))
        {
            var baseTypeMetadata = (InterfaceMetadata)model.Register(baseType);
            this.baseTypes.Add(baseTypeMetadata);
            baseTypeMetadata.AddDerivedType(this);
        }
    }
}

namespace FendaVia.Em2s.Metadata
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Reflection;

    using FendaVia.Em2s.Collections;
    using FendaVia.Em2s.Entities;

    /// <summary>
    /// Represents type metadata.
    /// </summary>
    public sealed class TypeMetadata : TypeMetadataBase, IDisplayableName
    {
        private readonly ReadOnlyCollection<TypeMetadata> derivedTypes;

        private readonly IList<InterfaceMetadata> interfaces;

        private readonly ReadOnlyCollection<InterfaceMetadata> interfacesCollection;

        private readonly bool isEntity;

        private readonly bool isAbstract;

        private readonly bool isHiddenInConfiguratorForm;

        private readonly bool isHiddenInConfiguratorHierarchyTypeSelector;

        private LocalizableString displayName;

        private TypeMetadata baseType;

        private ReadOnlyCollection<FieldMetadata> fields;

        internal TypeMetadata(Type clrType)
            : base(clrType)
        {
            ValidationHelper.IsNotNull(clrType, nameof(clrType));
            ValidationHelper.IsFalse<ArgumentException>(clrType.IsInterface, nameof(clrType.IsInterface));

            this.interfaces = new List<InterfaceMetadata>();
            this.interfacesCollection = new ReadOnlyCollection<InterfaceMetadata>(this.interfaces);
            // This is a typed view over the base class's derived type list, so types added later
            // through AddDerivedType appear here without copying.
            this.derivedTypes = new ReadOnlyCollection<TypeMetadata>(
                new CastCollection<TypeMetadataBase, TypeMetadata>(base.DerivedTypes));

            this.displayName = AttributeHelper.GetDisplayName(clrType);
            this.isEntity = typeof(EntityBase).IsAssignableFrom(clrType);
            this.isAbstract = this.ClrType.IsAbstract;
            // These flags record only whether the attribute is present on this type, so one
            // inherited from a base class still counts.
            this.isHiddenInConfiguratorForm = this.ClrType.GetCustomAttribute<HideInConfiguratorFormAttribute>() is not null;
            this.isHiddenInConfiguratorHierarchyTypeSelector = this.ClrType.GetCustomAttribute<HideInConfiguratorHierarchyTypeSelectorAttribute>() is not null;
        }

        /// <summary>
        /// Gets the value indicating whether the type is an entity.
        /// </summary>
        public bool IsEntity => this.isEntity;

        /// <summary>
        /// Gets the value indicating whether the type is an abstract class.
        /// </summary>
        public bool IsAbstract => this.isAbstract;

        /// <summary>
        /// Gets the value indicating whether to show metadata in configurator form.
        /// </summary>
        public bool IsHiddenInConfiguratorForm => this.isHiddenInConfiguratorForm;

        /// <summary>
        /// Gets the value indicating whether to show metadata in configurator hierarchy type selector.
        /// </summary>
        public bool IsHiddenInConfiguratorHierarchyTypeSelector => this.isHiddenInConfiguratorHierarchyTypeSelector;

        /// <summary>
        /// Gets the display name of the type.
        /// </summary>
        public LocalizableString DisplayName => this.displayName;

        /// <summary>
        /// Gets the interface implemented by this type.
        /// </summary>
        public ReadOnlyCollection<InterfaceMetadata> Interfaces => this.interfacesCollection;

        /// <summary>
        /// Gets the fields declared on this type.
        /// </summary>
        public ReadOnlyCollection<FieldMetadata> Fields => this.fields;

        /// <summary>
        /// Gets the base type of this type.
        /// </summary>
        public TypeMetadata BaseType => this.baseType;

        /// <summary>
        /// Gets derived types of this type.
        /// </summary>
        public new ReadOnlyCollection<TypeMetadata> DerivedTypes => this.derivedTypes;

        /// <summary>
        /// Gets all derived types of this type.
        /// </summary>
        /// <returns>Derived types array.</returns>
        public new TypeMetadata[] GetAllDerivedTypes() => base.GetAllDerivedTypes().Cast<TypeMetadata>().ToArray();

        /// <summary>
        /// Gets all base types of this type.
        /// </summary>
        /// <returns>Base types array.</returns>
        public TypeMetadata[] GetAllBaseTypes()
        {
            // This recursion ends at a type with no base type, and the result runs from the
            // nearest base type outward.
            if (this.BaseType == null)
            {
                return [];
            }

            List<TypeMetadata> baseTypes = [this.BaseType];
            baseTypes.AddRange(this.BaseType.GetAllBaseTypes());

            return baseTypes.ToArray();
        }

        internal override void ApplyClientMetadata(ClientTypeMetadataBase clientMetadata)
        {
            base.ApplyClientMetadata(clientMetadata);
            // This replaces the display name taken from the attribute at construction, so the
            // client metadata wins once applied.
            this.displayName = ((ClientTypeMetadata)clientMetadata).DisplayName;
        }

        internal override void Initialize(ModelMetadata model)
        {
            base.Initialize(model);
            // This needs base.Initialize to have run first, because it filters the member list
            // that the base call builds.
            this.fields = new ReadOnlyCollection<FieldMetadata>(base.Members.OfType<FieldMetadata>().ToArray());

            if (this.ClrType.BaseType != null)
            {
                // Registering the base type may create and initialize its metadata, and the cast
                // assumes it is a class and never an interface or enum.
                this.baseType = (TypeMetadata)model.Register(this.ClrType.BaseType);
                this.baseType.AddDerivedType(this);
            }

            // Only interfaces not already implemented by the base type are linked here, so each
            // interface lists the class that first brings it in rather than every subclass.
            foreach (Type i in GetTopLevelInterfaces(this.ClrType))
            {
                InterfaceMetadata interfaceMetadata = (InterfaceMetadata)model.Register(i);
                this.interfaces.Add(interfaceMetadata);
                interfaceMetadata.AddDerivedType(this);
            }
        }

        private static IEnumerable<Type> GetTopLevelInterfaces(Type type)
        {
            // Retrieve the interfaces implemented by this type.
            IEnumerable<Type> interfaces = type.GetInterfaces();

            // Remove those interface that are implemented by the base type.
            if (type.BaseType != null)
            {
                // An interface that the base type already implements is dropped even if this type
                // declares it again.
                interfaces = interfaces.Except(type.BaseType.GetInterfaces());
            }

            return interfaces;
        }
    }
}

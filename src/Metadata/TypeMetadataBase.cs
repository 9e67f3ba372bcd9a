/*
 * Holds reflected metadata for one CLR type, built in stages. The constructor fixes the
 * data-contract names and tags. Initialize, called with a ModelMetadata, fills Members and
 * Properties, which stay null until then. Derived types are appended as other types register
 * against this one. Client metadata is either built lazily on the first ClientMetadata read or
 * supplied through ApplyClientMetadata. ApplyClientMetadata looks members up in Members, so it
 * must run after Initialize. Create chooses the concrete subclass for a CLR type.
 */
namespace FendaVia.Em2s.Metadata
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Reflection;

    using FendaVia.Em2s.Entities;

    /// <summary>
    /// Represents type metadata.
    /// </summary>
    public abstract class TypeMetadataBase
    {
        /// <summary>
        /// Extra types that IsPrimitive treats as primitive. They are matched by exact equality, so
        /// a type deriving from one of them is not covered here.
        /// </summary>
        private static readonly Type[] primitiveTypes = [typeof(Type), typeof(string), typeof(Guid), typeof(DateTime), typeof(TimeSpan)];

        private readonly Type clrType;

        private readonly string dataContractName;

        private readonly string dataContractNamespace;

        /// <summary>
        /// Mutable list appended by AddDerivedType. It is exposed only through
        /// derivedTypesCollection.
        /// </summary>
        private readonly IList<TypeMetadataBase> derivedTypes;

        /// <summary>
        /// Read-only view wrapping derivedTypes, so types added later still show through
        /// DerivedTypes.
        /// </summary>
        private readonly ReadOnlyCollection<TypeMetadataBase> derivedTypesCollection;

        /// <summary>
        /// Stays null unless both the data-contract name and namespace are non-null.
        /// </summary>
        private readonly string dataContractFullName;

        /// <summary>
        /// Null until Initialize runs.
        /// </summary>
        private ReadOnlyCollection<MemberMetadata> members;

        /// <summary>
        /// Null until Initialize runs; holds the PropertyMetadata subset of members.
        /// </summary>
        private ReadOnlyCollection<PropertyMetadata> properties;

        private bool isAutomaticRegistration;

        private ClientTypeMetadataBase clientMetadata;

        /// <summary>
        /// Separates "not yet computed" from "computed as null", because clientMetadata can
        /// legitimately stay null for excluded types.
        /// </summary>
        private bool clientMetadataInitialized;

        private protected TypeMetadataBase(Type clrType)
        {
            ValidationHelper.IsNotNull(clrType, nameof(clrType));

            this.derivedTypes = new List<TypeMetadataBase>();
            this.derivedTypesCollection = new ReadOnlyCollection<TypeMetadataBase>(this.derivedTypes);

            this.clrType = clrType;
            this.dataContractName = MetadataHelper.GetDataContractName(clrType);
            this.dataContractNamespace = MetadataHelper.GetDataContractNamespace(clrType);
            // GetTags walks up the base-type chain, so a type without its own tags inherits the
            // nearest ancestor's.
            this.Tags = new ReadOnlyCollection<string>(this.GetTags(clrType));

            // Only when both parts exist is a full data-contract name built; otherwise
            // DataContractFullName is null.
            if (this.dataContractNamespace != null && this.dataContractName != null)
            {
                this.dataContractFullName = MetadataHelper.GetDataContractFullName(
                    this.dataContractNamespace, this.dataContractName);
            }
        }

        /// <summary>
        /// Gets the properties declared on this type.
        /// </summary>
        public ReadOnlyCollection<PropertyMetadata> Properties => this.properties;

        /// <summary>
        /// Gets the type members.
        /// </summary>
        public ReadOnlyCollection<MemberMetadata> Members => this.members;

        /// <summary>
        /// Gets derived types of this type.
        /// </summary>
        public ReadOnlyCollection<TypeMetadataBase> DerivedTypes => this.derivedTypesCollection;

        /// <summary>
        /// Gets the namespace where this type is declared.
        /// </summary>
        public string Namespace => this.clrType.Namespace;

        /// <summary>
        /// Gets the name of this type.
        /// </summary>
        public string Name => this.clrType.Name;

        /// <summary>
        /// Gets the full name of the type.
        /// </summary>
        /// <returns>Type name.</returns>
        public string FullName => ReflectionHelper.GetShortTypeName(this.ClrType);

        /// <summary>
        /// Gets the name of the type in the data contract.
        /// </summary>
        public string DataContractName => this.dataContractName;

        /// <summary>
        /// Gets the namespace of the type in the data contract.
        /// </summary>
        public string DataContractNamespace => this.dataContractNamespace;

        /// <summary>
        /// Gets the full name of the type in the data contract.
        /// </summary>
        public string DataContractFullName => this.dataContractFullName;

        /// <summary>
        /// Gets the value indicating whether the type is a result of automatic registration.
        /// </summary>
        public bool IsAutomaticRegistration
        {
            get => this.isAutomaticRegistration;

            internal set => this.isAutomaticRegistration = value;
        }

        /// <summary>
        /// Gets the type of the corresponding instance on the client.
        /// </summary>
        public Type ClrType => this.clrType;

        /// <summary>
        /// Gets the client metadata.
        /// </summary>
        public virtual ClientTypeMetadataBase ClientMetadata
        {
            get
            {
                // The value is computed once on first read and then cached, even when the cached
                // value is null.
                if (!this.clientMetadataInitialized)
                {
                    // Client metadata is built only for types with a data-contract name, excluding
                    // EntityReference-derived types and types matching the generic WcfNullable<>
                    // definition; those keep null.
                    if (this.dataContractName != null
                        && !typeof(EntityReference).IsAssignableFrom(this.ClrType)
                        && !ReflectionHelper.IsAssignableFromGenericType(this.ClrType, typeof(WcfNullable<>)))
                    {
                        this.clientMetadata = ClientTypeMetadataBase.Create(this);
                    }

                    // The flag is set even when nothing was created, so the checks above are not
                    // repeated on later reads.
                    this.clientMetadataInitialized = true;
                }

                return this.clientMetadata;
            }
        }

        /// <summary>
        /// Gets the collection of metadata tags.
        /// </summary>
        public ReadOnlyCollection<string> Tags { get; }

        /// <summary>
        /// Types reported primitive get no member scan in Initialize.
        /// </summary>
        private bool IsPrimitive
        {
            get
            {
                // Check for primitive types.
                if (this.clrType.IsPrimitive)
                {
                    return true;
                }

                // Check for special cases when a complex type is considered as primitive.
                if (primitiveTypes.Contains(this.clrType))
                {
                    return true;
                }

                // EntityReference and its subclasses count as primitive, so their members are not
                // scanned and Initialize takes the EntityReference<> branch instead.
                if (typeof(EntityReference).IsAssignableFrom(this.clrType))
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets all derived types of this type.
        /// </summary>
        /// <returns>Derived types array.</returns>
        public TypeMetadataBase[] GetAllDerivedTypes() => this.DerivedTypes
            .Cast<TypeMetadataBase>()
            .RecursiveSelect(t => t.DerivedTypes)
            .ToArray();

        /// <summary>
        /// Returns this type name.
        /// </summary>
        /// <returns>The type name.</returns>
        public override string ToString() => this.clrType.ToString();

        /// <summary>
        /// Checks interfaces first, then enums, then everything else. For example,
        /// typeof(IDisposable) gives InterfaceMetadata, typeof(DayOfWeek) gives EnumMetadata, and
        /// typeof(string) gives TypeMetadata.
        /// </summary>
        internal static TypeMetadataBase Create(Type clrType)
        {
            ValidationHelper.IsNotNull(clrType, nameof(clrType));

            if (clrType.IsInterface)
            {
                return new InterfaceMetadata(clrType);
            }

            if (clrType.IsEnum)
            {
                return new EnumMetadata(clrType);
            }

            return new TypeMetadata(clrType);
        }

        internal void AddDerivedType(TypeMetadataBase typeMetadataBase)
        {
            ValidationHelper.IsNotNull(typeMetadataBase, nameof(typeMetadataBase));

            // There is no duplicate check; adding the same type twice lists it twice in
            // DerivedTypes.
            this.derivedTypes.Add(typeMetadataBase);
        }

        /// <summary>
        /// Unions properties with fields whose names don't start with "&lt;", which excludes
        /// auto-property backing fields. It then drops explicit implementations of IEntityBase,
        /// IEntityReference, IVersionableObject and IInnerObject, whose member names begin with the
        /// interface's full name. It also drops members whose type lives under the ClientProxy
        /// namespace, and the member named Type, but only when describing IEntityReference itself.
        /// The result is ordered by name.
        /// </summary>
        internal virtual IEnumerable<MemberInfo> GetMembers() => ReflectionHelper.GetProperties(this.ClrType).Cast<MemberInfo>()
            .Union(ReflectionHelper.GetFields(this.ClrType).Where(f => !f.Name.StartsWith("<")).Cast<MemberInfo>()) // exclude compiler-generated fields
            .Where(m => !m.Name.StartsWith(typeof(IEntityBase).FullName))
            .Where(m => !m.Name.StartsWith(typeof(IEntityReference).FullName))
            .Where(m => !m.Name.StartsWith(typeof(IVersionableObject).FullName))
            .Where(m => !m.Name.StartsWith(typeof(IInnerObject).FullName))
            .Where(m => !ReflectionHelper.GetMemberType(m).FullName.StartsWith("FendaVia.Em2s.Services.ClientProxy"))
            .Where(m => this.ClrType != typeof(IEntityReference) || m.Name != "Type")
            .OrderBy(m => m.Name);

        internal virtual void Initialize(ModelMetadata model)
        {
            ValidationHelper.IsNotNull(model, nameof(model));

            IList<MemberMetadata> members = new List<MemberMetadata>();

            // Primitive types end up with empty Members and Properties rather than null.
            if (!this.IsPrimitive)
            {
                foreach (MemberInfo memberInfo in this.GetMembers())
                {
                    // Throws an ArgumentException for a disallowed override, which aborts
                    // Initialize before members and properties are assigned.
                    this.CheckThatOverriddenPropertiesDoesNotAddDataMember(memberInfo);

                    // Members keep the name order produced by GetMembers.
                    members.Add(MemberMetadata.Create(model, memberInfo));
                }
            }
            else if (this.clrType.IsGenericType && this.clrType.GetGenericTypeDefinition() == typeof(EntityReference<>))
            {
                // Scan the generic parameter type of the EntityReference, required to register the entity for JSON serialization.
                // Not perfect if multiple EntityReferences generic parameter have the same entity type, but it showed better results than the previous implementation scanning the client code.
                model.Register(this.clrType.GetGenericArguments()[0]);
            }

            // Members are assigned only after every member has been created and checked.
            this.members = new ReadOnlyCollection<MemberMetadata>(members);
            // Properties is the PropertyMetadata subset of the same member list, in the same
            // order.
            this.properties = new ReadOnlyCollection<PropertyMetadata>(
                members.OfType<PropertyMetadata>().ToArray());
        }

        /// <summary>
        /// Attaches supplied client metadata and pushes each client member onto the server member
        /// with the same DataMemberName.
        /// </summary>
        internal virtual void ApplyClientMetadata(ClientTypeMetadataBase clientMetadata)
        {
            ValidationHelper.IsNotNull(clientMetadata, nameof(clientMetadata));

            // The value is stored before validation. If a check below throws,
            // clientMetadataInitialized stays false, so a later ClientMetadata read computes and
            // overwrites it.
            this.clientMetadata = clientMetadata;

            // Detect duplicate names.
            IEnumerable<string> duplicateMembers = clientMetadata.Members
                .GroupBy(x => x.DataMemberName)
                .Where(group => group.Count() > 1)
                .Select(group => group.Key);
            // For example, client members named Id, Name and Id make the message list "Id".
            // Several duplicated names are joined with "/".
            if (duplicateMembers.Count() > 0)
            {
                throw new InvalidOperationException(
                    StringHelper.FormatCurrentCulture(
                        MetadataResources.DuplicateMemberMetadata,
                        ReflectionHelper.GetShortTypeName(this.ClrType),
                        string.Join("/", duplicateMembers)));
            }

            foreach (ClientMemberMetadata clientMemberMetadata in clientMetadata.Members)
            {
                // Throws InvalidOperationException if two server members share the same
                // DataMemberName.
                MemberMetadata memberMetadata = this.Members.SingleOrDefault(
                    p => p.DataMemberName == clientMemberMetadata.DataMemberName);

                if (memberMetadata == null)
                {
                    throw new InvalidOperationException(
                        StringHelper.FormatCurrentCulture(
                            MetadataResources.MemberMetadataNotFoundInType,
                            clientMemberMetadata.DataMemberName,
                            ReflectionHelper.GetShortTypeName(this.ClrType)));
                }

                // Each server member receives exactly one client member, because duplicates were
                // rejected above.
                memberMetadata.ApplyClientMetadata(clientMemberMetadata);
            }

            // Marks the metadata as initialized so the ClientMetadata getter returns the supplied
            // value instead of building its own.
            this.clientMetadataInitialized = true;
        }

        /// <summary>
        /// Returns the tags of the first type, walking from this type up through its bases, that
        /// carries any MetadataTagAttribute. Levels are not merged. For example, with B : A, if B
        /// has no tags and A has "x", the result is ["x"]; if no type has tags, the result is
        /// empty.
        /// </summary>
        private string[] GetTags(Type memberType)
        {
            while (memberType is not null)
            {
                string[] tags = memberType.GetCustomAttributes<MetadataTagAttribute>().Select(at => at.Tag).ToArray();

                if (tags.Length > 0)
                {
                    return tags;
                }

                memberType = memberType.BaseType;
            }

            return [];
        }

        /// <summary>
        /// Only properties declared on this very type and marked as data members are examined;
        /// everything else returns at once.
        /// </summary>
        private void CheckThatOverriddenPropertiesDoesNotAddDataMember(MemberInfo member)
        {
            // Verify that it's a property member
            if (this.clrType == null
                || member.MemberType != MemberTypes.Property
                || member.DeclaringType != this.clrType
                || !ReflectionHelper.IsDataMember(member))
            {
                return;
            }

            MethodInfo getter = ((PropertyInfo)member).GetGetMethod();

            // The check is skipped when a member with the getter's name is reported as declared on
            // another type.
            if (this.clrType.GetMembers().Any(p => p.Name == getter?.Name && p.DeclaringType != this.clrType))
            {
                return;
            }

            Type baseType = this.clrType.BaseType;
            // Looks up a base property by the same name; this is null when there is no base type
            // or no such property.
            PropertyInfo basePropertyInfo = baseType?.GetProperty(member.Name);
            // Placeholders: {0} member name, {1} this type's full name, {2} base full name, {3}
            // property type name, {4} base simple name, {5} base property name, {6} this type's
            // simple name. Doubled braces print literal braces.
            const string CultureInvariantMessageFormat =
                "Property \"{0}\" of type \"{1}\" with data member attribute override property of type \"{2}\" without data member attribute.\r\n" +
                "This property will not be serialized correctly.\r\n" +
                "We suggest you use the following example to declare your property :\r\n" +
                "\r\n" +
                "[DataContract]\r\n" +
                "public class {4}\r\n" +
                "{{\r\n" +
                "    [...]\r\n" +
                "\r\n" +
                "    public {3} Base{5} {{ get; set; }}\r\n" +
                "\r\n" +
                "    [...]\r\n" +
                "}}\r\n" +
                "\r\n" +
                "[DataContract]\r\n" +
                "public class {6} : {4}\r\n" +
                "{{\r\n" +
                "    [...]\r\n" +
                "    \r\n" +
                "    [DataMember]\r\n" +
                "    public {3} {5} {{ get => this.Base{5}; set => this.Base{5} = value; }}\r\n" +
                "\r\n" +
                "    [...]\r\n" +
                "}}\r\n";

            // Throws only when the base has a same-named property without the data member
            // attribute. For example, Base.Code lacking [DataMember] that is overridden by
            // Derived.Code with [DataMember] raises an ArgumentException.
            if (basePropertyInfo != null && !ReflectionHelper.IsDataMember(basePropertyInfo))
            {
#pragma warning disable CA1305 // Specify IFormatProvider.
                var baseDataContractInScopeTypeName = baseType.FullName;
                var baseDataContractTypeName = baseType.Name;
                var basePropertyTypeName = basePropertyInfo.PropertyType.Name;
                var basePropertyName = basePropertyInfo.Name;
                var dataContractInScopeTypeName = this.clrType.FullName;
                var dataContractTypeName = this.clrType.Name;

                string message = string.Format(CultureInvariantMessageFormat,
                    member.Name, dataContractInScopeTypeName,
                    baseDataContractInScopeTypeName, basePropertyTypeName,
                    baseDataContractTypeName, basePropertyName, dataContractTypeName);

                throw new ArgumentException(message);
#pragma warning restore CA1305 // Specify IFormatProvider.
            }
        }
    }
}

/*
 * Derives the data-contract names that identify model types and members. A full name is the
 * contract namespace and name joined by "/", read from DataContract, or from InterfaceDataContract
 * for interfaces, with defaults for enums and for System assemblies. Generic contract names are
 * formatted with a name derived for each generic argument, recursing through arrays and nested
 * contracts. Member names come from DataMember or EnumMember. A type without a contract attribute
 * yields null, but a generic argument without one throws.
 */
namespace FendaVia.Em2s.Metadata;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

public static class MetadataHelper
{
    /// <summary>
    /// The CLR namespace is appended after "/" for enums without a contract and for System-assembly
    /// contracts that omit a namespace.
    /// </summary>
    private const string DefaultNamespace = "http://schemas.datacontract.org/2004/07";
    /// <summary>
    /// These short names replace generic arguments of the listed types instead of reading their
    /// contract attributes.
    /// </summary>
    private static readonly IDictionary<Type, string> primitiveNames =
        new Dictionary<Type, string>
        {
            { typeof(int), "int" },
            { typeof(byte), "byte" },
            { typeof(double), "double" },
            { typeof(short), "short" },
            { typeof(long), "long" },
            { typeof(string), "string" },
            { typeof(Guid), "guid" }
        };

    public static string GetDataContractFullName(Type type)
    {
        // A null parent makes a missing attribute return null instead of throwing.
        var contractAttributeInfo = GetDataContractAttribute(type, null);
        if (contractAttributeInfo == null)
        {
            return null;
        }

        // This throws for a non-System contract that declares no namespace, so the null check
        // above does not make the call fail-free.
        var contractNamespace = GetDataContractNamespace(type);
        var contractName = GetDataContractName(type, contractAttributeInfo);

        return GetDataContractFullName(contractNamespace, contractName);
    }

    public static string GetDataContractFullName(string ns, string name)
    {
        ValidationHelper.IsNotNull(ns, nameof(ns));
        ValidationHelper.IsNotNull(name, nameof(name));

        // For example, namespace "urn:a" and name "Item" give "urn:a/Item".
        return ns + "/" + name;
    }

    public static string GetDataMemberName(MemberInfo member)
    {
        ValidationHelper.IsNotNull(member, nameof(member));

        // DataMember takes precedence over EnumMember. A blank Name or Value falls back to the CLR
        // member name. A member with neither attribute returns null, which MemberMetadata treats
        // as having no client metadata.
        var dataMember = AttributesCache.Get<DataMemberAttribute>(member, false);
        if (dataMember == null)
        {
            var enumMember = AttributesCache.Get<EnumMemberAttribute>(member, false);
            if (enumMember == null)
            {
                return null;
            }
            if (!string.IsNullOrWhiteSpace(enumMember.Value))
            {
                return enumMember.Value;
            }
        }
        else if (!string.IsNullOrWhiteSpace(dataMember.Name))
        {
            return dataMember.Name;
        }

        return member.Name;
    }

    public static string GetDataContractNamespace(Type objectType)
    {
        ValidationHelper.IsNotNull(objectType, nameof(objectType));

        var contractAttributeInfo = GetDataContractAttribute(objectType, null);
        if (contractAttributeInfo == null)
        {
            return null;
        }

        if (contractAttributeInfo.Namespace == null)
        {
            // This is a prefix test on the assembly's full name. A matching contract type in
            // namespace N gets DefaultNamespace + "/N"; any other type throws.
            if (objectType.Assembly.FullName.StartsWith("System"))
            {
                return DefaultNamespace + "/" + objectType.Namespace;
            }

            throw new InvalidOperationException(StringHelper.FormatCurrentCulture(MetadataResources.ObjectHasNoDataContractNamespace, objectType));
        }

        return contractAttributeInfo.Namespace;
    }

    public static string GetDataContractName(Type objectType)
    {
        ValidationHelper.IsNotNull(objectType, nameof(objectType));

        var contractAttributeInfo = GetDataContractAttribute(objectType, null);
        if (contractAttributeInfo == null)
        {
            return null;
        }

        return GetDataContractName(objectType, contractAttributeInfo);
    }

    private static string GetDataContractName(Type objectType, DataContractAttributeInfo attributeInfo)
    {
        // A blank contract name falls back to the CLR name, which for generics keeps the arity
        // suffix, such as "Page`1". Only an explicit name is formatted with generic argument
        // names.
        if (string.IsNullOrWhiteSpace(attributeInfo.Name))
        {
            return objectType.Name;
        }

        if (objectType.IsGenericType)
        {
            var name = attributeInfo.Name;
            // The argument names are passed in declaration order, so the first generic argument
            // supplies the first format argument.
            object[] paramArray = objectType.GetGenericArguments().Select(parameterType => GetDataContractGenericName(objectType, parameterType)).ToArray();
            
            return StringHelper.FormatInvariantCulture(name, paramArray);
        }

        return attributeInfo.Name;
    }

    private static string GetDataContractGenericName(Type objectType, Type parameterType)
    {
        // For example, int[][] resolves as "ArrayOf" + "ArrayOf" + "int", giving
        // "ArrayOfArrayOfint".
        if (primitiveNames.TryGetValue(parameterType, out var name))
        {
            return name;
        }

        if (parameterType.IsArray)
        {
            return "ArrayOf" + GetDataContractGenericName(objectType, parameterType.GetElementType());
        }
            
        if (parameterType.IsInterface)
        {
            return parameterType.FullName.Replace(" ", string.Empty);
        }

        // Passing objectType as the parent makes a missing contract attribute throw. A generic
        // argument that is itself generic recurses through GetDataContractName. An enum argument
        // without an attribute uses its CLR name.
        return GetDataContractName(parameterType, GetDataContractAttribute(parameterType, objectType));
    }

    private static DataContractAttributeInfo GetDataContractAttribute(Type objectType, Type objectParentType)
    {
        DataContractAttributeInfo contractAttributeInfo = null;

        if (objectType.IsInterface)
        {
            var contractAttribute = AttributesCache.Get<InterfaceDataContractAttribute>(objectType, false);
            if (contractAttribute != null)
            {
                contractAttributeInfo = new DataContractAttributeInfo(contractAttribute);
            }
        }
        else
        {
            var contractAttribute = AttributesCache.Get<DataContractAttribute>(objectType, false);
            if (contractAttribute == null)
            {
                // A synthesized contract gives every enum a full name. Returning here skips the
                // missing-attribute handling below.
                if (objectType.IsEnum)
                {
                    return new DataContractAttributeInfo(objectType.Name, DefaultNamespace + "/" + objectType.Namespace);
                }
            }
            else
            {
                contractAttributeInfo = new DataContractAttributeInfo(contractAttribute);
            }
        }

        if (contractAttributeInfo == null)
        {
            if (objectParentType != null)
            {
                throw new InvalidOperationException(StringHelper.FormatCurrentCulture(MetadataResources.ObjectOfGenericObjectHasNoDataContractAttribute, objectType, objectParentType));
            }

            return null;
        }

        return contractAttributeInfo;
    }

    /// <summary>
    /// Gives both attribute kinds one shape, so callers read Name and Namespace without knowing
    /// which attribute supplied them.
    /// </summary>
    private class DataContractAttributeInfo
    {
        public DataContractAttributeInfo(DataContractAttribute attribute) : this(attribute.Name, attribute.Namespace)
        {
        }

        public DataContractAttributeInfo(InterfaceDataContractAttribute attribute) : this(attribute.Name, attribute.Namespace)
        {
        }

        public DataContractAttributeInfo(string name, string ns)
        {
            this.Name = name;
            this.Namespace = ns;
        }

        public string Name { get; }

        public string Namespace { get; }
    }
}

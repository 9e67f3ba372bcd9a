namespace FendaVia.Em2s.Metadata;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

/// <summary>
/// Registry of type metadata, found by CLR type or case-insensitive contract full name.
/// </summary>
public sealed class ModelMetadata : IModelMetadata
{
    private static readonly TraceSource traceSource = TraceSourceExtensions.Create<ModelMetadata>();

    /// <summary>
    /// Holds the single instance created with useSingleton; Dispose clears it so another can be
    /// created.
    /// </summary>
    private static ModelMetadata current;
    private readonly ConcurrentDictionary<Type, TypeMetadataBase> clrTypes;
    private readonly ConcurrentDictionary<string, TypeMetadataBase> typesPerDataContractFullname;
    private readonly IList<TypeMetadataBase> types;
    private readonly ReadOnlyCollection<TypeMetadataBase> typesCollection;

    /// <param name="objectsType">Types to register in the metadata</param>
    /// <param name="useSingleton">Should this meta-model be used as singleton instance?</param>
    public ModelMetadata(IEnumerable<Type> objectsType, bool useSingleton = true) : this(useSingleton)
    {
        ValidationHelper.AllItemsAreNotNull(objectsType, nameof(objectsType));

        // Types passed here are marked as explicit registrations, unlike types pulled in through
        // members or bases.
        objectsType.ForEach(type => this.Register(type, null, false));
    }

    internal ModelMetadata(bool useSingleton = true)
    {
        if (useSingleton)
        {
            // A second singleton instance throws until the first one is disposed.
            if (current != null)
            {
                throw new InvalidOperationException(MetadataResources.ModelMetadataAlreadyCreated);
            }
            current = this;
        }

        this.types = new List<TypeMetadataBase>();
        this.clrTypes = new ConcurrentDictionary<Type, TypeMetadataBase>();
        // Contract names are compared ignoring case, so "A/Pump" and "a/pump" are one key.
        this.typesPerDataContractFullname = new ConcurrentDictionary<string, TypeMetadataBase>(StringComparer.OrdinalIgnoreCase);
        this.typesCollection = new ReadOnlyCollection<TypeMetadataBase>(this.types);
    }

    [Obsolete("Do not use singleton instances. It is recommended to inject the instance through dependency injection. This singleton will be removed in the next versions of EM2S")]
    public static ModelMetadata Current => current;

    public ReadOnlyCollection<TypeMetadataBase> Types => this.typesCollection;

    internal static TraceSource TraceSource => traceSource;

    /// <summary>
    /// Gets a type metadata with its CLR type.
    /// </summary>
    public TypeMetadataBase GetTypeMetadata(Type clrType)
    {
        ValidationHelper.IsNotNull(clrType, nameof(clrType));

        if (this.clrTypes.TryGetValue(clrType, out var typeMetadata))
        {
            return typeMetadata;
        }

        return null;
    }

    /// <summary>
    /// Gets a type metadata with the type's data contract's full name.
    /// </summary>
    /// <param name="dataContractFullName">Full name of the data contract (with namespace and type's name).</param>
    /// <returns>A type metadata.</returns>
    public TypeMetadataBase GetTypeMetadata(string dataContractFullName)
    {
        ValidationHelper.IsNotNullOrWhiteSpace(dataContractFullName, nameof(dataContractFullName));

        if (this.typesPerDataContractFullname.TryGetValue(dataContractFullName, out var typeMetadata))
        {
            return typeMetadata;
        }

        return null;
    }

    /// <summary>
    /// Gets the client types metadata.
    /// </summary>
    /// <returns>
    /// Array of client types metadata.
    /// </returns>
    public ClientTypeMetadataBase[] GetClientTypesMetadata()
    {
        return this.Types.Where(t => t.ClientMetadata != null).Select(t => t.ClientMetadata).ToArray();
    }

    /// <summary>
    /// Gets a model metadata for given property.
    /// </summary>
    /// <param name="property">Property to search for metadata.</param>
    /// <returns>A property metadata.</returns>
    public PropertyMetadata GetProperty(PropertyInfo property)
    {
        ValidationHelper.IsNotNull(property, nameof(property));

        return this.GetMember(property) as PropertyMetadata;
    }

    /// <summary>
    /// Gets the display name for a member metadata given its name.
    /// </summary>
    /// <param name="type">Declaring type.</param>
    /// <param name="memberName">Member full name.</param>
    /// <returns>Member display name.</returns>
    public LocalizableString GetDisplayName(Type type, string memberName)
    {
        ValidationHelper.IsNotNull(type, nameof(type));
        ValidationHelper.IsNotNullOrWhiteSpace(memberName, nameof(memberName));

        // Only TypeMetadata has members to search; other kinds report the type as not found.
        if (this.GetTypeMetadata(type) is not TypeMetadata typeMetadata)
        {
            throw new InvalidOperationException(StringHelper.FormatCurrentCulture(MetadataResources.TypeMetadataNotFound, type));
        }

        // SingleOrDefault throws if two members share the name.
        var propertyMetadata = typeMetadata.Members.SingleOrDefault(p => p.Name == memberName);
        if (propertyMetadata == null)
        {
            throw new InvalidOperationException(StringHelper.FormatCurrentCulture(MetadataResources.MemberMetadataNotFoundInType, memberName, type));
        }

        return propertyMetadata.DisplayName;
    }

    /// <summary>
    /// Gets the display name for a member metadata given its name.
    /// </summary>
    /// <param name="type">Model type (must implement <see cref="IDisplayableName"/>).</param>
    /// <returns>Model type name.</returns>
    public LocalizableString GetDisplayName(Type type)
    {
        ValidationHelper.IsNotNull(type, nameof(type));

        if (this.GetTypeMetadata(type) is not IDisplayableName typeDisplayableName)
        {
            throw new InvalidOperationException(StringHelper.FormatCurrentCulture(MetadataResources.TypeMetadataNotFound, type));
        }

        return typeDisplayableName.DisplayName;
    }

    /// <summary>
    /// Gets the display name for a given property.
    /// </summary>
    /// <param name="property">Model property.</param>
    /// <returns>Property display name.</returns>
    public LocalizableString GetDisplayName(PropertyInfo property)
    {
        ValidationHelper.IsNotNull(property, nameof(property));

        return this.GetProperty(property).DisplayName;
    }

    /// <summary>
    /// Gets the display name for a given enum value.
    /// </summary>
    /// <param name="enumValue">Enum value.</param>
    /// <returns>Enum value display name.</returns>
    public LocalizableString GetDisplayName(Enum enumValue)
    {
        ValidationHelper.IsNotNull(enumValue, nameof(enumValue));
        ValidationHelper.IsDefined(enumValue, nameof(enumValue));

        // Maps the value to its enum field by name, so undefined values are rejected first.
        return this.GetMember(enumValue.GetType().GetField(Enum.GetName(enumValue.GetType(), enumValue))).DisplayName;
    }

    public IEnumerable<Type> GetTypesAndTheirChildren(IEnumerable<Type> types)
    {
        return types
            .SelectMany(this.GetTypeAndItsChildren)
            .Distinct(); //Avoid duplicates
    }

    /// <summary>
    /// Caches each type with all its derived types, including itself, for repeated queries.
    /// </summary>
    private readonly ConcurrentDictionary<Type, HashSet<Type>> derivedTypesCache = new();

    private IReadOnlyCollection<Type> GetTypeAndItsChildren(Type type) //recursive
    {
        if (this.derivedTypesCache.TryGetValue(type, out HashSet<Type> cached))
        {
            return cached;
        }

        // The set is cached before recursing so that cycles return the partly filled set instead
        // of looping.
        this.derivedTypesCache[type] = cached = new HashSet<Type>();

        cached.Add(type);

        var typeMetadata = this.GetTypeMetadata(type);
        // Types not in the model still yield themselves.
        if (typeMetadata == null || typeMetadata.DerivedTypes.Count == 0)
        {
            return cached;
        }

        foreach (var subType in typeMetadata.DerivedTypes.SelectMany(t => this.GetTypeAndItsChildren(t.ClrType)))
        {
            cached.Add(subType);
        }

        return cached;
    }

    public void Dispose()
    {
        // Clears only the static singleton, and only when it is this instance; registered types
        // stay in this instance.
        if (ReferenceEquals(current, this))
        {
            current = null;
        }
        GC.SuppressFinalize(this);
    }

    internal TypeMetadataBase Register(Type clrType)
    {
        return this.Register(clrType, null, true);
    }

    internal TypeMetadataBase Register(Type clrType, ClientTypeMetadataBase clientMetadata)
    {
        // A null client description counts as a non-automatic registration.
        return this.Register(clrType, clientMetadata, clientMetadata?.IsAutomaticRegistration == true);
    }

    private MemberMetadata GetMember(MemberInfo member)
    {
        var typeMetadata = this.GetTypeMetadata(member.ReflectedType!);
        if (typeMetadata == null)
        {
            throw new InvalidOperationException(StringHelper.FormatCurrentCulture(MetadataResources.TypeMetadataNotFound, member.ReflectedType));
        }

        // Members are matched by name on the reflected type; Single throws when none or several
        // match.
        return typeMetadata.Members.Single(p => p.Name == member.Name);
    }

    private TypeMetadataBase Register(Type clrType, ClientTypeMetadataBase clientTypeMetadata, bool isAutomaticRegistration)
    {
        // On a new type the add path builds and initialises the metadata; on a known type it only
        // updates flags and client data.
        return this.clrTypes.AddOrUpdate(clrType,
            t => this.RegisterNewType(t, clientTypeMetadata, isAutomaticRegistration),
            (_, existingType) => this.UpdateRegisteredType(existingType, clientTypeMetadata, isAutomaticRegistration));
    }

    private TypeMetadataBase RegisterNewType(Type clrType, ClientTypeMetadataBase clientTypeMetadata, bool isAutomaticRegistration)
    {
        var dataContractFullName = MetadataHelper.GetDataContractFullName(clrType);
        if (dataContractFullName != null)
        {
            // Two different CLR types may not share a contract full name.
            var existingTypeWithSameName = this.types.FirstOrDefault(t => t.DataContractFullName == dataContractFullName && t.ClrType.FullName != clrType.FullName);
            if (existingTypeWithSameName != null)
            {
                throw new InvalidOperationException(StringHelper.FormatCurrentCulture(MetadataResources.DataContractAlreadyRegistered, clrType, existingTypeWithSameName.ClrType, dataContractFullName));
            }

            // The same full type name under this contract may already be known from another Type
            // object; that entry is reused.
            var existingType = this.types.FirstOrDefault(t => t.DataContractFullName == dataContractFullName && t.ClrType.FullName == clrType.FullName);
            if (existingType != null)
            {
                return existingType;
            }
        }

        //Create CLR type's metadata
        var typeMetadata = TypeMetadataBase.Create(clrType);

        typeMetadata.IsAutomaticRegistration = isAutomaticRegistration;
        // The type is stored before Initialize so that recursive registration through members or
        // bases finds it and stops.
        this.types.Add(typeMetadata);
        // Stored here as well because Initialize runs inside the AddOrUpdate factory, before it
        // stores its own result.
        this.clrTypes.TryAdd(clrType, typeMetadata);
        if (!string.IsNullOrWhiteSpace(typeMetadata.DataContractFullName))
        {
            this.typesPerDataContractFullname.TryAdd(typeMetadata.DataContractFullName, typeMetadata);
        }

        typeMetadata.Initialize(this);

        if (clientTypeMetadata != null)
        {
            // Client data is applied after Initialize so it overrides names read from attributes.
            typeMetadata.ApplyClientMetadata(clientTypeMetadata);
        }

        return typeMetadata;
    }

    private TypeMetadataBase UpdateRegisteredType(TypeMetadataBase existingTypeMetadata, ClientTypeMetadataBase clientTypeMetadata, bool isAutomaticRegistration)
    {
        // An automatic registration can turn explicit, but an explicit one never goes back to
        // automatic.
        if (existingTypeMetadata.IsAutomaticRegistration)
        {
            existingTypeMetadata.IsAutomaticRegistration = isAutomaticRegistration;
        }

        if (clientTypeMetadata != null)
        {
            existingTypeMetadata.ApplyClientMetadata(clientTypeMetadata);
        }

        return existingTypeMetadata;
    }
}

/// <summary>
/// Extensions for <see cref="IModelMetadata"/> type.
/// </summary>
public static class ModelMetadataExtensions
{
    /// <summary>
    /// Gets a display name for a given type.
    /// Throws an exception if the type does not implement <see cref="IDisplayableName"/>.
    /// </summary>
    /// <typeparam name="T">Type to get its display name.</typeparam>
    /// <param name="modelMetadata">Model metadata.</param>
    public static LocalizableString GetDisplayName<T>(this IModelMetadata modelMetadata)
    {
        ValidationHelper.IsNotNull(modelMetadata, nameof(modelMetadata));

        return modelMetadata.GetDisplayName(typeof(T));
    }

    /// <summary>
    /// Gets the display name for a given property (from its name as a string expression).
    /// </summary>
    /// <remarks>
    /// You can use it this way to get display name of a member:
    /// localizable <c>GetDisplayName(this.ModelMetadata.GetDisplayName&lt;ModelType&gt;(m =&gt; m.Property))</c>.
    /// </remarks>
    /// <typeparam name="T">Model type.</typeparam>
    /// <param name="modelMetadata">Model metadata.</param>
    /// <param name="property">Model property.</param>
    /// <returns>Property display name.</returns>
    public static LocalizableString GetDisplayName<T>(this IModelMetadata modelMetadata, System.Linq.Expressions.Expression<Func<T, object>> property)
    {
        ValidationHelper.IsNotNull(modelMetadata, nameof(modelMetadata));
        ValidationHelper.IsNotNull(property, nameof(property));

        return modelMetadata.GetDisplayName(property.GetProperty());
    }

    /// <summary>
    /// Gets a model metadata for given property.
    /// </summary>
    /// <typeparam name="T">Type to get its property (such as <c>u => u.Name</c>).</typeparam>
    /// <param name="modelMetadata">Model metadata.</param>
    /// <param name="property">Property to search for metadata.</param>
    /// <returns>A property metadata.</returns>
    public static PropertyMetadata GetProperty<T>(this IModelMetadata modelMetadata, System.Linq.Expressions.Expression<Func<T, object>> property)
    {
        ValidationHelper.IsNotNull(property, nameof(property));

        return modelMetadata.GetProperty(property.GetProperty());
    }
}

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.Serialization;
using System.Text;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Reflection helpers: short type names that round-trip through <see cref="GetType(string, bool)"/>,
    /// member lookups, generic type inspection and instantiation.
    /// </summary>
    public static class ReflectionHelper
    {
        /// <summary>
        /// Short type names already computed, by type.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, string> ShortTypeNames = new ConcurrentDictionary<Type, string>();

        /// <summary>
        /// Types already resolved, by the name they were asked with. Names that failed to resolve are
        /// not kept, so an assembly loaded later can still provide them.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Type> TypesByName = new ConcurrentDictionary<string, Type>(StringComparer.Ordinal);

        /// <summary>
        /// Generic arguments found for a type and an open generic type.
        /// </summary>
        private static readonly ConcurrentDictionary<(Type Type, Type OpenGenericType), Type[]> GenericArguments = new ConcurrentDictionary<(Type, Type), Type[]>();

        /// <summary>
        /// Parameterless constructor of each type, public or not; <c>null</c> when the type has none.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, ConstructorInfo> ParameterlessConstructors = new ConcurrentDictionary<Type, ConstructorInfo>();

        /// <summary>
        /// Gets the name of a type as <c>Namespace.Type, AssemblyName</c>, without version, culture or
        /// public key token. Generic arguments are written the same way, between double brackets, e.g.
        /// <c>System.Collections.Generic.List`1[[System.Int32, System.Private.CoreLib]], System.Private.CoreLib</c>.
        /// <see cref="GetType(string, bool)"/> resolves the name back to the type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>The short assembly qualified name of the type.</returns>
        public static string GetShortTypeName(this Type type)
        {
            ValidationHelper.IsNotNull(type, nameof(type));

            return ShortTypeNames.GetOrAdd(type, t =>
            {
                var builder = new StringBuilder();
                // A path's stand-in for a type known only at run time (DynamicObjectType) answers
                // nothing but its name, its assembly and its system type, which is object.
                AppendTypeName(builder, t.UnderlyingSystemType);
                // Array, pointer and closed generic types live in the assembly of their element
                // type or generic definition, which Type.Assembly reports.
                builder.Append(", ").Append(t.Assembly.GetName().Name);
                return builder.ToString();
            });
        }

        /// <summary>
        /// Gets the type of the given name: a short name given by <see cref="GetShortTypeName"/>, a fully
        /// assembly qualified name, or a name without assembly. Assemblies already loaded are searched by
        /// simple name before any is loaded, and version, culture and token are not required to match.
        /// </summary>
        /// <param name="typeName">The type name.</param>
        /// <param name="throwOnError"><c>true</c> to throw when the type cannot be found; <c>false</c> to return <c>null</c>.</param>
        /// <returns>The type, or <c>null</c> when it is not found and <paramref name="throwOnError"/> is <c>false</c>.</returns>
        public static Type? GetType(string typeName, bool throwOnError = false)
        {
            ValidationHelper.IsNotNullOrWhiteSpace(typeName, nameof(typeName));

            if (TypesByName.TryGetValue(typeName, out var type))
            {
                return type;
            }

            type = Type.GetType(typeName, ResolveAssembly, ResolveType, throwOnError);
            if (type != null)
            {
                TypesByName[typeName] = type;
            }

            return type;
        }

        /// <summary>
        /// Gets the instance properties of a type and of its base types, public or not, ordered by name,
        /// a property hidden or overridden in a derived type appearing once.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>The properties.</returns>
        public static IEnumerable<PropertyInfo> GetProperties(Type type)
        {
            return EntityReflectionHelpers.GetProperties(type);
        }

        /// <summary>
        /// Gets the instance fields of a type and of its base types, public or not, ordered by name;
        /// interfaces have none.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>The fields.</returns>
        public static IEnumerable<FieldInfo> GetFields(Type type)
        {
            return EntityReflectionHelpers.GetFields(type);
        }

        /// <summary>
        /// Gets the property read by an expression such as <c>() =&gt; this.Name</c>.
        /// </summary>
        /// <typeparam name="TValue">The property type.</typeparam>
        /// <param name="expression">The expression reading the property.</param>
        /// <returns>The property.</returns>
        /// <exception cref="ArgumentException">The expression does not read a property.</exception>
        public static PropertyInfo GetProperty<TValue>(Expression<Func<TValue>> expression)
        {
            ValidationHelper.IsNotNull(expression, nameof(expression));

            return GetProperty(expression.Body, nameof(expression));
        }

        /// <summary>
        /// Gets the property read by an expression such as <c>u =&gt; u.Name</c>. The conversion to
        /// <see cref="object"/> the compiler adds for value types is skipped.
        /// </summary>
        /// <typeparam name="T">The type owning the property.</typeparam>
        /// <param name="expression">The expression reading the property.</param>
        /// <returns>The property.</returns>
        /// <exception cref="ArgumentException">The expression does not read a property.</exception>
        public static PropertyInfo GetProperty<T>(this Expression<Func<T, object>> expression)
        {
            ValidationHelper.IsNotNull(expression, nameof(expression));

            return GetProperty(expression.Body, nameof(expression));
        }

        /// <summary>
        /// Gets the property whose data member name is the given name: the name given by its
        /// <see cref="DataMemberAttribute"/>, or its own name when the attribute gives none. When no data
        /// member has that name, the property of that name is returned, data member or not.
        /// </summary>
        /// <param name="type">The type owning the property.</param>
        /// <param name="dataMemberName">The data member name.</param>
        /// <returns>The property, or <c>null</c> when none matches.</returns>
        public static PropertyInfo GetPropertyFromDataMemberName(Type type, string dataMemberName)
        {
            ValidationHelper.IsNotNull(type, nameof(type));
            ValidationHelper.IsNotNull(dataMemberName, nameof(dataMemberName));

            var properties = GetProperties(type).ToArray();
            return properties.FirstOrDefault(property => IsDataMember(property) && string.Equals(GetDataMemberName(property), dataMemberName, StringComparison.Ordinal))
                ?? properties.FirstOrDefault(property => string.Equals(property.Name, dataMemberName, StringComparison.Ordinal));
        }

        /// <summary>
        /// Gets the underlying type of a <see cref="Nullable{T}"/> type, or the type itself when it is
        /// not nullable.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>The non nullable type.</returns>
        public static Type GetNonNullableType(Type type)
        {
            ValidationHelper.IsNotNull(type, nameof(type));

            return Nullable.GetUnderlyingType(type) ?? type;
        }

        /// <summary>
        /// Gets the type of the value held by a member: property type, field type, event handler type,
        /// method return type, or the type itself for a nested type.
        /// </summary>
        /// <param name="member">The member.</param>
        /// <returns>The member type.</returns>
        /// <exception cref="ArgumentException">The member kind has no value type.</exception>
        public static Type GetMemberType(this MemberInfo member)
        {
            ValidationHelper.IsNotNull(member, nameof(member));

            switch (member)
            {
                case PropertyInfo property:
                    return property.PropertyType;
                case FieldInfo field:
                    return field.FieldType;
                case EventInfo @event:
                    return @event.EventHandlerType;
                case MethodInfo method:
                    return method.ReturnType;
                case Type type:
                    return type;
                default:
                    throw new ArgumentException("Member " + member.Name + " of kind " + member.MemberType + " has no value type.", nameof(member));
            }
        }

        /// <summary>
        /// Gets whether a member carries a <see cref="DataMemberAttribute"/>. As for data contract
        /// serialization, a property overriding a data member property is a data member too, although the
        /// attribute is not inherited.
        /// </summary>
        /// <param name="member">The member.</param>
        /// <returns><c>true</c> when the member is a data member.</returns>
        public static bool IsDataMember(MemberInfo member)
        {
            ValidationHelper.IsNotNull(member, nameof(member));

            return GetDataMemberAttribute(member) != null;
        }

        /// <summary>
        /// Gets the properties of a type, as <see cref="GetProperties"/> does, that carry a
        /// <see cref="DataMemberAttribute"/>.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>The data member properties.</returns>
        public static IEnumerable<PropertyInfo> GetDataMemberProperties(Type type)
        {
            ValidationHelper.IsNotNull(type, nameof(type));

            return GetProperties(type).Where(IsDataMember);
        }

        /// <summary>
        /// Gets the generic arguments with which a type is, derives from or implements a closed form of an
        /// open generic type, e.g. <c>[int]</c> for <c>List&lt;int&gt;</c> and <c>ICollection&lt;&gt;</c>.
        /// When several interfaces match, the arguments of the first one found are returned.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="openGenericType">The open generic type, class or interface.</param>
        /// <returns>The generic arguments, or an empty array when the type does not match.</returns>
        public static Type[] GetGenericArgumentsOfType(Type type, Type openGenericType)
        {
            ValidationHelper.IsNotNull(type, nameof(type));
            ValidationHelper.IsNotNull(openGenericType, nameof(openGenericType));

            return GenericArguments.GetOrAdd((type, openGenericType), key => FindGenericArguments(key.Type, key.OpenGenericType));
        }

        /// <summary>
        /// Gets whether a type is, derives from or implements a closed form of an open generic type, e.g.
        /// <c>true</c> for <c>EntityReference&lt;Pump&gt;</c> and <c>EntityReference&lt;&gt;</c>.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="openGenericType">The open generic type, class or interface.</param>
        /// <returns><c>true</c> when the type matches.</returns>
        public static bool IsAssignableFromGenericType(this Type type, Type openGenericType)
        {
            return GetGenericArgumentsOfType(type, openGenericType).Length > 0;
        }

        /// <summary>
        /// Gets whether a type implements <see cref="IEntityReference"/>.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns><c>true</c> when the type is an entity reference type.</returns>
        public static bool IsEntityReference(this Type type)
        {
            return EntityReflectionHelpers.IsReference(type);
        }

        /// <summary>
        /// Gets whether <see cref="InstantiateOrGetUninitialized"/> can create an instance of a type: a
        /// class or structure that is neither abstract, nor open generic, nor an array, string, pointer or
        /// by-reference type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns><c>true</c> when the type can be instantiated.</returns>
        public static bool IsInstantiable(Type type)
        {
            ValidationHelper.IsNotNull(type, nameof(type));

            return !type.IsAbstract
                && !type.IsInterface
                && !type.ContainsGenericParameters
                && !type.IsArray
                && !type.IsPointer
                && !type.IsByRef
                && type != typeof(string);
        }

        /// <summary>
        /// Creates an instance of a type with its parameterless constructor, public or not; when it has
        /// none, returns an instance on which no constructor ran and whose fields hold their default
        /// values. There is a single method of this name, since it is found by name through reflection.
        /// </summary>
        /// <param name="type">The type, which must be instantiable (see <see cref="IsInstantiable"/>).</param>
        /// <returns>The new instance.</returns>
        public static object InstantiateOrGetUninitialized(Type type)
        {
            ValidationHelper.IsNotNull(type, nameof(type));

            var constructor = ParameterlessConstructors.GetOrAdd(type, t => t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null));
            if (constructor == null)
            {
                return RuntimeHelpers.GetUninitializedObject(type);
            }

            try
            {
                return constructor.Invoke(null);
            }
            catch (TargetInvocationException exception) when (exception.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
                throw;
            }
        }

        /// <summary>
        /// Creates an instance of a type with the constructor, public or not, matching the given arguments.
        /// An exception thrown by the constructor is thrown as it is, not wrapped.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="args">The constructor arguments; none for the parameterless constructor.</param>
        /// <returns>The new instance.</returns>
        public static object Instantiate(Type type, params object[] args)
        {
            ValidationHelper.IsNotNull(type, nameof(type));

            try
            {
                return Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args ?? Array.Empty<object>(), null);
            }
            catch (TargetInvocationException exception) when (exception.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
                throw;
            }
        }

        /// <summary>
        /// Gets the property read by an expression body, skipping conversions.
        /// </summary>
        private static PropertyInfo GetProperty(Expression body, string parameterName)
        {
            while (body is UnaryExpression unary && (unary.NodeType == ExpressionType.Convert || unary.NodeType == ExpressionType.ConvertChecked))
            {
                body = unary.Operand;
            }

            if (body is MemberExpression member && member.Member is PropertyInfo property)
            {
                return property;
            }

            throw new ArgumentException("The expression " + body + " does not read a property.", parameterName);
        }

        /// <summary>
        /// Gets the data member name of a property: the name given by its attribute, or its own name.
        /// </summary>
        private static string GetDataMemberName(PropertyInfo property)
        {
            var attribute = GetDataMemberAttribute(property);
            return string.IsNullOrEmpty(attribute?.Name) ? property.Name : attribute.Name;
        }

        /// <summary>
        /// Gets the <see cref="DataMemberAttribute"/> of a member or, for a property overriding another,
        /// of the nearest overridden property carrying one.
        /// </summary>
        private static DataMemberAttribute GetDataMemberAttribute(MemberInfo member)
        {
            var attribute = AttributesCache.Get<DataMemberAttribute>(member, false);
            if (attribute != null || member is not PropertyInfo property)
            {
                return attribute;
            }

            var accessor = property.GetGetMethod(true) ?? property.GetSetMethod(true);
            var rootType = accessor?.GetBaseDefinition().DeclaringType;
            if (accessor == null || rootType == accessor.DeclaringType)
            {
                // Not an override: a property hiding another with the new modifier is not serialized
                // through the hidden one.
                return null;
            }

            var indexParameters = property.GetIndexParameters().Select(parameter => parameter.ParameterType).ToArray();
            for (var type = accessor.DeclaringType.BaseType; type != null; type = type.BaseType)
            {
                var baseProperty = type
                    .GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(candidate => candidate.Name == property.Name
                        && candidate.GetIndexParameters().Select(parameter => parameter.ParameterType).SequenceEqual(indexParameters));
                attribute = baseProperty == null ? null : AttributesCache.Get<DataMemberAttribute>(baseProperty, false);
                if (attribute != null || type == rootType)
                {
                    return attribute;
                }
            }

            return null;
        }

        /// <summary>
        /// Writes the name of a type without its assembly, generic arguments being written with their
        /// short assembly qualified name.
        /// </summary>
        private static void AppendTypeName(StringBuilder builder, Type type)
        {
            if (type.IsArray)
            {
                AppendTypeName(builder, type.GetElementType());
                var rank = type.GetArrayRank();
                if (type.IsSZArray)
                {
                    builder.Append("[]");
                }
                else if (rank == 1)
                {
                    builder.Append("[*]");
                }
                else
                {
                    builder.Append('[').Append(',', rank - 1).Append(']');
                }
            }
            else if (type.IsPointer)
            {
                AppendTypeName(builder, type.GetElementType());
                builder.Append('*');
            }
            else if (type.IsByRef)
            {
                AppendTypeName(builder, type.GetElementType());
                builder.Append('&');
            }
            else if (type.IsGenericType && !type.IsGenericTypeDefinition)
            {
                // The definition name keeps the arity suffixes of its declaring types, e.g.
                // Outer`1+Inner`1, and the arguments list those of the declaring types first.
                builder.Append(type.GetGenericTypeDefinition().FullName).Append('[');
                var arguments = type.GetGenericArguments();
                for (int i = 0; i < arguments.Length; i++)
                {
                    if (i > 0)
                    {
                        builder.Append(',');
                    }

                    builder.Append('[').Append(GetShortTypeName(arguments[i])).Append(']');
                }

                builder.Append(']');
            }
            else
            {
                // Generic parameters have no full name.
                builder.Append(type.FullName ?? type.Name);
            }
        }

        /// <summary>
        /// Finds the generic arguments of the first closed form of an open generic type among a type, its
        /// base types and its interfaces.
        /// </summary>
        private static Type[] FindGenericArguments(Type type, Type openGenericType)
        {
            for (var current = type; current != null; current = current.BaseType)
            {
                if (current.IsGenericType && current.GetGenericTypeDefinition() == openGenericType)
                {
                    return current.GetGenericArguments();
                }
            }

            if (openGenericType.IsInterface)
            {
                foreach (var @interface in type.GetInterfaces())
                {
                    if (@interface.IsGenericType && @interface.GetGenericTypeDefinition() == openGenericType)
                    {
                        return @interface.GetGenericArguments();
                    }
                }
            }

            return Type.EmptyTypes;
        }

        /// <summary>
        /// Finds an assembly by simple name among the loaded assemblies, and loads it otherwise.
        /// </summary>
        private static Assembly ResolveAssembly(AssemblyName assemblyName)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (string.Equals(assembly.GetName().Name, assemblyName.Name, StringComparison.OrdinalIgnoreCase))
                {
                    return assembly;
                }
            }

            try
            {
                return Assembly.Load(new AssemblyName(assemblyName.Name));
            }
            catch (Exception exception) when (exception is FileNotFoundException || exception is FileLoadException || exception is BadImageFormatException)
            {
                // Type.GetType throws or returns null, as asked, when no assembly is found.
                return null;
            }
        }

        /// <summary>
        /// Finds a type in the given assembly or, when the name has no assembly, in this assembly, the core
        /// library and then the loaded assemblies.
        /// </summary>
        private static Type ResolveType(Assembly assembly, string typeName, bool ignoreCase)
        {
            if (assembly != null)
            {
                return assembly.GetType(typeName, false, ignoreCase);
            }

            var type = typeof(ReflectionHelper).Assembly.GetType(typeName, false, ignoreCase) ?? Type.GetType(typeName, false, ignoreCase);
            if (type != null)
            {
                return type;
            }

            foreach (var loadedAssembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = loadedAssembly.GetType(typeName, false, ignoreCase);
                if (type != null)
                {
                    return type;
                }
            }

            return null;
        }
    }
}

/*
 * Makes a deep copy of an object graph by walking its fields through reflection. A map from each
 * source object to its copy is kept, so an object reached twice, or through a cycle, is copied
 * once and that copy is reused. DeepCloneByPreservingReferences is the entry point and sends
 * arrays and other objects to their own cloning methods. Those methods call back into it for each
 * element or field and share the same map. An object whose type matches a registered cloner is
 * handed to that function instead of being walked, and fields of certain service, delegate and
 * reflection types keep the original reference.
 */
using Microsoft.Extensions.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ForecastData;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Deep-clones object graphs by reflection and keeps shared and circular references.
    /// The cloner registered for a type is used first, if there is one.
    /// Delegates, time series managers, configuration, service providers and reflection members are copied by reference.
    /// Compute methods, Lazy, Func and Action fields are also copied by reference.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static class EntityCloner
    {
        /// <summary>
        /// The map is keyed by reference: when the caller passes none, one is created with
        /// reference equality, so distinct but equal objects still get separate copies.
        /// </summary>
        public static T DeepCloneByPreservingReferences<T>(this T instance, Dictionary<object,object>? convertedNodes = null) where T : class
        {
            ValidationHelper.IsNotNull(instance, nameof(instance));

            if (convertedNodes == null)
                convertedNodes = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);

            // Example: when A.X and A.Y point to the same B, the first visit stores B→B' and the
            // second visit returns B' from here, so the copy of A shares B' too.
            if (convertedNodes.TryGetValue(instance, out object? cloned))
                return (T)cloned;

            Type type = instance.GetType();

            // Value types arrive boxed and are returned as the same box. Writing the box back into
            // a field copies its value, but reference fields inside the struct still point at the
            // originals.
            if (type.IsValueType || type == typeof(string))
            {
                return instance;
            }
            else if (type.IsArray)
            { 
                return DeepCloneArray(instance, convertedNodes, type); 
            }
            else
            {
                return (T) DeepCloneObject(instance, convertedNodes, type);
            }
        }

        /// <summary>
        /// Maps a type to its registered clone function; RegisterCloner overwrites an earlier entry
        /// for the same type.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, Func<object, object?>?> Cloners = new();
        /// <summary>
        /// These are open generic definitions: a field whose declared generic type has one of them
        /// as its definition is copied by reference.
        /// </summary>
        private static readonly HashSet<Type> FieldGenericTypesNotToBeConverted = new() { typeof(CodedPeriodicComputeMethod<>), typeof(CodedInstantComputeMethod<>), typeof(Lazy<>), typeof(Func<>), typeof(Action<>)};

        public static void RegisterCloner<T>(Func<T,T> cloner)
        {
            ValidationHelper.IsNotNull(cloner, nameof(cloner));

            // Wraps the typed function so the lookup can call it with an object;
            // TryToCloneWithCloner calls it only for instances whose type is assignable to T.
            Cloners[typeof(T)] = o => cloner((T)o);
        }

        [Obsolete("Formatter-based serialization is obsolete and should not be used")]
        private static object DeepCloneObject<T>(T instance, Dictionary<object, object> convertedNodes, Type objType) where T : class
        {
            ValidationHelper.IsNotNull(objType, nameof(objType));
            // A cloner's result is returned as it is and its fields are not walked; a null result
            // falls through to reflection cloning.
            var clonedObj = TryToCloneWithCloner(instance, convertedNodes, objType);
            if (clonedObj != null)
                return clonedObj;

            // Creates the copy without running any constructor or field initializer, so every
            // field value comes from the loop below. Null source fields are skipped and stay at
            // their zero default.
            var retVal =  FormatterServices.GetUninitializedObject(objType);
            // Registering the copy before walking the fields lets a cycle close. With A.Next = B
            // and B.Next = A, cloning B.Next finds A here and reuses A' instead of recursing
            // forever.
            convertedNodes[instance] = retVal;

            foreach (FieldInfo fieldInfo in ReflectionHelper.GetFields(objType))
            {
                object? fieldValue = fieldInfo.GetValue(instance);

                if (fieldValue is null)
                    continue;

                // A field that points at the object itself is set to the copy.
                if (fieldValue == instance)
                    fieldInfo.SetValue(retVal, retVal);
                else if (fieldInfo.FieldType.IsAssignableTo(typeof(Delegate)) || 
                    fieldInfo.FieldType == typeof(Action) || 
                    typeof(ITimeSeriesManager).IsAssignableFrom(fieldInfo.FieldType) || 
                    typeof(ITimeSeriesForecastDataManager).IsAssignableFrom(fieldInfo.FieldType) ||
                    typeof(IConfiguration).IsAssignableFrom(fieldInfo.FieldType) ||
                    typeof(System.IServiceProvider).IsAssignableFrom(fieldInfo.FieldType) ||
                    typeof(IServiceProvider).IsAssignableFrom(fieldInfo.FieldType) ||
                    typeof(MemberInfo).IsAssignableFrom(fieldInfo.FieldType))
                    fieldInfo.SetValue(retVal, fieldValue);
                else if (fieldInfo.FieldType.IsGenericType &&
                    FieldGenericTypesNotToBeConverted.Contains(fieldInfo.FieldType.GetGenericTypeDefinition()))
                    fieldInfo.SetValue(retVal, fieldValue);
                else
                    fieldInfo.SetValue(retVal, DeepCloneByPreservingReferences(fieldValue, convertedNodes));
            }

            return retVal;
        }

        private static object? TryToCloneWithCloner<T>(T instance, Dictionary<object, object> convertedNodes, Type objType) where T : class
        {
            // Takes the first registered type that the runtime type is assignable to, so a cloner
            // for a base class or interface also applies to subclasses. When several match, which
            // one wins depends on the dictionary's enumeration order.
            var cloner = Cloners.FirstOrDefault(c => c.Key.IsAssignableFrom(objType)).Value;
            if (cloner != null)
                return convertedNodes[instance] = cloner(instance);

            return null;
        }

        private static T DeepCloneArray<T>(T instance, Dictionary<object, object> convertedNodes, Type objType) where T : class
        {
            Type elementType = objType.GetElementType();
            Array? typedArray = instance as Array;
            // Builds an array with the same element type and the same length in each dimension; a
            // 2×3 source gives Rank 2 and lengths {2, 3}.
            Array? clonedArray = Array.CreateInstance(elementType, Enumerable.Range(0, typedArray.Rank).Select(typedArray.GetLength).ToArray());
            // As with objects, the copy is registered before the elements are cloned, so an
            // element that leads back to this array reuses the copy.
            convertedNodes[instance] = clonedArray;

            int[] indices = new int[typedArray.Rank];
            // Visits Length positions in total through a multi-dimensional index tuple, which
            // ArrayHelper.MoveToNextIndex advances after each read. Null elements are left at the
            // new array's default.
            for (int i = 0; i < typedArray.Length; i++)
            {
                object? element = typedArray.GetValue(indices);

                if (element is not null)
                    clonedArray.SetValue(DeepCloneByPreservingReferences(element, convertedNodes), indices);

                ArrayHelper.MoveToNextIndex(indices, typedArray);
            }

            return (T)(object)clonedArray;
        }
    }
}

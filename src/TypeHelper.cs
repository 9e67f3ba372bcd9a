/*
 * Answers type-classification questions such as string, numeric, collection or entity reference,
 * and memoizes each answer per type in its own thread-safe dictionary. Most checks reduce to an
 * assignability test, which is itself cached in a two-level dictionary keyed first by the
 * reference type, then by the tested type. IsCollection builds on IsString and IsBinary, so text
 * and byte sequences are never reported as collections.
 */
using System.Collections.Concurrent;
using System.Linq;
using NetTopologySuite.Geometries;

namespace FendaVia.Em2s
{
   internal static class TypeHelper
   {
      /// <summary>
      /// An open generic type, tested with IsAssignableFromGenericType rather than
      /// IsAssignableFrom, which cannot match an open definition against a closed type.
      /// </summary>
      private static readonly Type EntityReferenceType = typeof(EntityReference<>);

      private static readonly ConcurrentDictionary<Type, bool> IsBinaryDictionary =
         new ConcurrentDictionary<Type, bool>();

      private static readonly ConcurrentDictionary<Type, bool> IsCollectionDictionary =
         new ConcurrentDictionary<Type, bool>();

      private static readonly ConcurrentDictionary<Type, bool> IsDateTimeDictionary =
         new ConcurrentDictionary<Type, bool>();

      private static readonly ConcurrentDictionary<Type, bool> IsEntityCollectionDictionary =
         new ConcurrentDictionary<Type, bool>();

      private static readonly ConcurrentDictionary<Type, bool> IsEntityReferenceDictionary =
         new ConcurrentDictionary<Type, bool>();

      private static readonly ConcurrentDictionary<Type, bool> IsGeometryDictionary =
         new ConcurrentDictionary<Type, bool>();

      private static readonly ConcurrentDictionary<Type, bool> IsGuidDictionary =
         new ConcurrentDictionary<Type, bool>();

      private static readonly ConcurrentDictionary<Type, bool> IsNumericDictionary =
         new ConcurrentDictionary<Type, bool>();

      private static readonly ConcurrentDictionary<Type, bool> IsObjectBaseDictionary =
         new ConcurrentDictionary<Type, bool>();

      private static readonly ConcurrentDictionary<Type, bool> IsStringDictionary =
         new ConcurrentDictionary<Type, bool>();

      private static readonly ConcurrentDictionary<Type, bool> IsTimeStampedDictionary =
         new ConcurrentDictionary<Type, bool>();

      /// <summary>
      /// Matched by exact type: bool counts as numeric, while char, uint, sbyte and nullable forms
      /// such as int? do not.
      /// </summary>
      private static readonly Type[] NumericTypes =
         {typeof(byte), typeof(short), typeof(int), typeof(long), typeof(double), typeof(float), typeof(bool), typeof(decimal)};

      /// <summary>
      /// The outer key is the reference type; the inner key is the type tested against it.
      /// </summary>
      private static readonly ConcurrentDictionary<Type, ConcurrentDictionary<Type, bool>>
         IsAssignableFromDictionary =
            new ConcurrentDictionary<Type, ConcurrentDictionary<Type, bool>>();


      public static bool IsAssignableFrom(Type referencetype, Type type)
      {
         ValidationHelper.IsNotNull(type, nameof(type));
         ValidationHelper.IsNotNull(referencetype, nameof(referencetype));

         // Both arguments to GetOrAdd are evaluated before the lookup; when the key already
         // exists, its stored value is returned and the new one discarded.
         return IsAssignableFromDictionary.GetOrAdd(referencetype, new ConcurrentDictionary<Type, bool>()).GetOrAdd(type,
            referencetype.IsAssignableFrom(type));
      }

      public static bool IsBinary(Type type)
      {
         ValidationHelper.IsNotNull(type, nameof(type));

         // Any type implementing IEnumerable<byte>, such as byte[] or List<byte>, counts as
         // binary.
         return IsBinaryDictionary.GetOrAdd(type, IsAssignableFrom(typeof (IEnumerable<byte>), type));
      }

      public static bool IsCollection(Type type)
      {
         ValidationHelper.IsNotNull(type, nameof(type));

         // Uses the factory overload, so the checks below run only when the type is not yet
         // cached.
         return IsCollectionDictionary.GetOrAdd(type, ty =>
         {
            // String and byte sequences implement IEnumerable<T> but are excluded first, so they
            // are treated as values.
            if (IsString(ty))
               return false;

            if (IsBinary(ty))
               return false;

            if (!ty.IsAssignableFromGenericType(typeof (IEnumerable<>)))
               return false;

            return true;
         });
      }

      public static bool IsDateTime(Type type)
      {
         ValidationHelper.IsNotNull(type, nameof(type));

         // A nullable DateTime? type returns false, since DateTime is not assignable from it;
         // IsGuid behaves the same way for Guid?.
         return IsDateTimeDictionary.GetOrAdd(type, IsAssignableFrom(typeof (DateTime), type));
      }

      public static bool IsEntityCollection(Type type)
      {
         ValidationHelper.IsNotNull(type, nameof(type));

         return IsEntityCollectionDictionary.GetOrAdd(type, IsAssignableFrom(typeof (IEntityCollection), type));
      }

      public static bool IsEntityReference(Type type)
      {
         ValidationHelper.IsNotNull(type, nameof(type));

         return IsEntityReferenceDictionary.GetOrAdd(type, type.IsAssignableFromGenericType(EntityReferenceType));
      }

      public static bool IsGeometry(Type type)
      {
         ValidationHelper.IsNotNull(type, nameof(type));

         return IsGeometryDictionary.GetOrAdd(type, IsAssignableFrom(typeof (Geometry), type));
      }

      public static bool IsGuid(Type type)
      {
         ValidationHelper.IsNotNull(type, nameof(type));

         return IsGuidDictionary.GetOrAdd(type, IsAssignableFrom(typeof (Guid), type));
      }

      public static bool IsNumeric(Type type)
      {
         ValidationHelper.IsNotNull(type, nameof(type));

         return IsNumericDictionary.GetOrAdd(type, NumericTypes.Contains(type));
      }

      public static bool IsObjectBase(Type type)
      {
         ValidationHelper.IsNotNull(type, nameof(type));

         // ObjectVisitor uses this to keep collections that are also IObjectBase from being walked
         // element by element.
         return IsObjectBaseDictionary.GetOrAdd(type, IsAssignableFrom(typeof (IObjectBase), type));
      }

      public static bool IsString(Type type)
      {
         ValidationHelper.IsNotNull(type, nameof(type));

         return IsStringDictionary.GetOrAdd(type, IsAssignableFrom(typeof (string), type));
      }

      public static bool IsTimeStamped(Type type)
      {
         ValidationHelper.IsNotNull(type, nameof(type));

         // This is an interface test: it is true for any class or interface that implements
         // ITimeStampedProperty.
         return IsTimeStampedDictionary.GetOrAdd(type, IsAssignableFrom(typeof (ITimeStampedProperty), type));
      }
   }
}

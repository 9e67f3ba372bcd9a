/*
 * Attribute form of a uniqueness rule, declared on a class with a name and a comma-separated
 * property list, plus static methods that register or remove rules through UniqueConstraintHelper.
 * AllowMultiple lets one class carry several rules, and Inherited passes them on to subclasses.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace FendaVia.Em2s
{
   [Obsolete("Use the validation EntityBase.OnValidateVersionContext() or IConfigurationVersionValidator features instead.")]
   [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
   public sealed class UniqueConstraintAttribute : Attribute
   {
      private readonly string name;

      /// <summary>
      /// Stored trimmed and read-only, and filled once in the constructor.
      /// </summary>
      private readonly ReadOnlyCollection<string> properties;


      [Obsolete("Use the validation EntityBase.OnValidateVersionContext() or IConfigurationVersionValidator features instead.")]
      public UniqueConstraintAttribute(string name, string properties)
      {
         this.name = name;
         // Each comma-separated entry is trimmed, so "Code , Name" gives the two items Code and
         // Name.
         this.properties = new ReadOnlyCollection<string>(
            properties.Split(',').Select(p => p.Trim()).ToArray());
      }


      [Obsolete("Use the validation EntityBase.OnValidateVersionContext() or IConfigurationVersionValidator features instead.")]
      public string Name
      {
         get { return name; }
      }

      [Obsolete("Use the validation EntityBase.OnValidateVersionContext() or IConfigurationVersionValidator features instead.")]
      public ReadOnlyCollection<string> Properties
      {
         get { return properties; }
      }


      [Obsolete("Use the validation EntityBase.OnValidateVersionContext() or IConfigurationVersionValidator features instead.")]
      public static UniqueConstraint Add<T>(string name, IReadOnlyList<string> properties) where T : IObjectBase
      {
         ValidationHelper.IsNotNullOrWhiteSpace(name, nameof(name));
         ValidationHelper.AllItemsAreNotNull(properties, nameof(properties));

         // Validates, then forwards with typeof(T), so both overloads reach the same registration
         // path and the checks run twice.
         return Add(typeof(T), name, properties);
      }

      [Obsolete("Use the validation EntityBase.OnValidateVersionContext() or IConfigurationVersionValidator features instead.")]
      public static UniqueConstraint Add(Type objectType, string name,
         IReadOnlyList<string> properties)
      {
         ValidationHelper.IsNotNull(objectType, nameof(objectType));
         ValidationHelper.IsNotNullOrWhiteSpace(name, nameof(name));
         ValidationHelper.AllItemsAreNotNull(properties, nameof(properties));

         // Registration is done by UniqueConstraintHelper, which returns the resulting
         // UniqueConstraint.
         return UniqueConstraintHelper.Add(objectType, name, properties);
      }

      [Obsolete("Use the validation EntityBase.OnValidateVersionContext() or IConfigurationVersionValidator features instead.")]
      public static void Remove(UniqueConstraint uniqueConstraint)
      {
         ValidationHelper.IsNotNull(uniqueConstraint, nameof(uniqueConstraint));

         // Removal is delegated to UniqueConstraintHelper after the null check.
         UniqueConstraintHelper.Remove(uniqueConstraint);
      }
   }
}

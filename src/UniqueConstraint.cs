/*
 * Describes a named uniqueness rule over a set of properties for an object type, and remembers
 * both the type it applies to and the type that first declared it. The first constructor starts a
 * rule on its own type. The second re-targets an existing rule to another type while keeping its
 * declaring type, name and property list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;

namespace FendaVia.Em2s
{
   [Obsolete("Use the validation EntityBase.OnValidateVersionContext() or IConfigurationVersionValidator features instead.")]
   public sealed class UniqueConstraint
   {
      private readonly Type objectType;
      private readonly Type declaringObjectType;
      private readonly string name;
      private readonly ReadOnlyCollection<PropertyInfo> properties;


      [Obsolete("Use the validation EntityBase.OnValidateVersionContext() or IConfigurationVersionValidator features instead.")]
      internal UniqueConstraint(Type objectType, string name, IEnumerable<PropertyInfo> properties)
      {
         ValidationHelper.IsNotNull(objectType, nameof(objectType));
         ValidationHelper.IsNotNullOrWhiteSpace(name, nameof(name));
         ValidationHelper.AllItemsAreNotNull(properties, nameof(properties));

         this.objectType = objectType;
         this.declaringObjectType = objectType;
         this.name = name;
         // Copied to an array, so later changes to the caller's sequence do not alter the
         // constraint.
         this.properties = new ReadOnlyCollection<PropertyInfo>(properties.ToArray());
      }

      [Obsolete("Use the validation EntityBase.OnValidateVersionContext() or IConfigurationVersionValidator features instead.")]
      internal UniqueConstraint(Type objectType, UniqueConstraint uniqueConstraint)
      {
         ValidationHelper.IsNotNull(objectType, nameof(objectType));
         ValidationHelper.IsNotNull(uniqueConstraint, nameof(uniqueConstraint));

         this.objectType = objectType;
         // Declaring type, name and property collection are taken from the source, so a rule
         // re-targeted several times still reports its first type; the collection instance is
         // shared.
         this.declaringObjectType = uniqueConstraint.declaringObjectType;
         this.properties = uniqueConstraint.properties;
         this.name = uniqueConstraint.name;
      }


      public Type ObjectType
      {
         get { return objectType; }
      }

      public Type DeclaringObjectType
      {
         get { return declaringObjectType; }
      }

      public string Name
      {
         get { return name; }
      }

      public ReadOnlyCollection<PropertyInfo> Properties
      {
         get { return properties; }
      }
   }
}

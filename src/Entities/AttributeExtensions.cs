/*
 * Report whether an entity's runtime type carries attribute TAttribute, also searching base
 * classes when inherit is true; the class and interface overloads behave identically.
 */
using System;

namespace FendaVia.Em2s.Entities;

public static class AttributeExtensions
{
   public static bool HasAttribute<TAttribute>(this EntityBase entity, bool inherit = false) where TAttribute : Attribute
   {
      return Attribute.GetCustomAttribute(entity.GetType(), typeof(TAttribute), inherit) is TAttribute;
   }

   public static bool HasAttribute<TAttribute>(this IEntityBase entity, bool inherit = false) where TAttribute : Attribute
   {
      return Attribute.GetCustomAttribute(entity.GetType(), typeof(TAttribute), inherit) is TAttribute;
   }
}

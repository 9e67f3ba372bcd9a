using System.Reflection;

namespace FendaVia.Em2s
{
   /// <summary>
   /// Represents the value of a property.
   /// </summary>
   public sealed class PropertyValue
   {
      private readonly object value;
      private readonly PropertyInfo property;


      /// <summary>
      /// Property is required; value may be null, and ToString renders it through StringHelper.
      /// </summary>
      internal PropertyValue(PropertyInfo property, object value)
      {
         ValidationHelper.IsNotNull(property, nameof(property));

         this.property = property;
         this.value = value;
      }


      /// <summary>
      /// Gets the property.
      /// </summary>
      /// <value>The property.</value>
      public PropertyInfo Property
      {
         get { return property; }
      }

      /// <summary>
      /// Gets the value.
      /// </summary>
      /// <value>The value.</value>
      public object Value
      {
         get { return value; }
      }

      /// <summary>
      /// Returns a <see cref="System.String" /> that represents this instance.
      /// </summary>
      /// <returns>
      /// A <see cref="System.String" /> that represents this instance.
      /// </returns>
      public override string ToString()
      {
         // Formatted as "name=value" using the current culture, so numbers and dates render
         // differently per locale.
         return StringHelper.FormatCurrentCulture("{0}={1}", Property.Name, StringHelper.ToString(Value));
      }
   }
}

using System;
using System.Reflection;

namespace FendaVia.Em2s
{
   /// <summary>
   /// Represents a criteria on a <see cref="IObjectBase"/> property.
   /// </summary>
   public sealed class ObjectPropertyCriteria
   {
      private string name;
      private ObjectPropertyOperatorCriteria op;


      /// <summary>
      /// Initializes a new instance of the <see cref="ObjectPropertyCriteria"/> class.
      /// </summary>
      /// <param name="name">The name.</param>
      public ObjectPropertyCriteria(string name)
         : this(name, null)
      {
      }

      /// <summary>
      /// Initializes a new instance of the <see cref="ObjectPropertyCriteria"/> class.
      /// </summary>
      /// <param name="property">The property.</param>
      public ObjectPropertyCriteria(PropertyInfo property)
         : this(property, null)
      {
         // This check runs after the chained constructor, which has already rejected a null
         // property, so it never fires on its own.
         ValidationHelper.IsNotNull(property, nameof(property));
      }

      /// <summary>
      /// Initializes a new instance of the <see cref="ObjectPropertyCriteria"/> class.
      /// </summary>
      /// <param name="property">The property.</param>
      /// <param name="value">The value.</param>
      public ObjectPropertyCriteria(PropertyInfo property, object value)
         : this(property, ObjectPropertyOperatorCriteria.Equal, value)
      {
      }

      /// <summary>
      /// Initializes a new instance of the <see cref="ObjectPropertyCriteria"/> class.
      /// </summary>
      /// <param name="name">The name.</param>
      /// <param name="value">The value.</param>
      public ObjectPropertyCriteria(string name, object value)
         : this(name, ObjectPropertyOperatorCriteria.Equal, value)
      {
      }

      /// <summary>
      /// Initializes a new instance of the <see cref="ObjectPropertyCriteria"/> class.
      /// </summary>
      /// <param name="property">The property.</param>
      /// <param name="op">The operator.</param>
      /// <param name="value">The value.</param>
      public ObjectPropertyCriteria(PropertyInfo property, ObjectPropertyOperatorCriteria op, object value)
      {
         // The operator must be a defined enum member; a value cast from an arbitrary integer is
         // rejected here and again by the Operator setter.
         ValidationHelper.IsNotNull(property, nameof(property));
         ValidationHelper.IsDefined(op, nameof(op));

         this.op = op;
         // Only the property name is kept, so a criteria built from a PropertyInfo is
         // indistinguishable from one built from the same name as a string.
         this.name = property.Name;
         this.Value = value;
      }

      /// <summary>
      /// Initializes a new instance of the <see cref="ObjectPropertyCriteria"/> class.
      /// </summary>
      /// <param name="name">The name.</param>
      /// <param name="op">The operator.</param>
      /// <param name="value">The value.</param>
      public ObjectPropertyCriteria(string name, ObjectPropertyOperatorCriteria op, object value)
      {
         // Empty or whitespace names are rejected, so Name is never blank once construction
         // succeeds.
         ValidationHelper.IsNotNullOrWhiteSpace(name, nameof(name));
         ValidationHelper.IsDefined(op, nameof(op));

         this.op = op;
         this.name = name;
         this.Value = value;
      }

      /// <summary>
      /// Gets the name of the property.
      /// </summary>
      /// <value>
      /// The name of the property.
      /// </value>
      public string Name
      {
         get { return name; }
      }

      /// <summary>
      /// Gets or sets the operator.
      /// </summary>
      /// <value>
      /// The operator.
      /// </value>
      public ObjectPropertyOperatorCriteria Operator
      {
         get { return op; }
         set
         {
            // The setter keeps the same rule as the constructors: only defined operator values are
            // accepted.
            ValidationHelper.IsDefined(value, nameof(value));
            op = value;
         }
      }

      /// <summary>
      /// Gets or sets the value.
      /// </summary>
      /// <value>
      /// The value.
      /// </value>
      public object Value { get; set; }

      /// <summary>
      /// Gets or sets a value indicating whether this instance is entity reference.
      /// </summary>
      /// <value>
      ///   <c>true</c> if this instance is entity reference; otherwise, <c>false</c>.
      /// </value>
      public bool IsEntityReference { get; set; }

      /// <summary>
      /// Returns a <see cref="System.String" /> that represents this instance.
      /// </summary>
      /// <returns>
      /// A <see cref="System.String" /> that represents this instance.
      /// </returns>
      public override string ToString()
      {
         // Contains gets its own wording; every other operator is rendered as "=", so for example
         // a criteria named Length with value 5 prints as "Length = 5" whatever the operator is.
         if (Operator == ObjectPropertyOperatorCriteria.Contains)
            return StringHelper.FormatCurrentCulture("{0} CONTAINS {1}", Name, StringHelper.ToString(Value));
         return StringHelper.FormatCurrentCulture("{0} = {1}", Name, StringHelper.ToString(Value));
      }
   }
}

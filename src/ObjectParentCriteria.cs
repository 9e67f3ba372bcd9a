using System;

namespace FendaVia.Em2s
{
   /// <summary>
   /// Carries only an optional parent id; a null ParentId leaves the criteria without a parent to
   /// match.
   /// </summary>
   [Obsolete("Use the ObjectProperty.Properties property instead")]
   public class ObjectParentCriteria
   {
      /// <summary>
      /// Initializes a new instance of the <see cref="ObjectParentCriteria"/> class.
      /// </summary>
      public ObjectParentCriteria()
      {
      }

      /// <summary>
      /// Gets or sets the parent id.
      /// </summary>
      /// <value>
      /// The parent id.
      /// </value>
      public Guid? ParentId { get; set; }
   }
}

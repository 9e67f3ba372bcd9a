using System;

namespace FendaVia.Em2s
{
  /// <summary>
  /// Provide common properties for objects which are identified by a name.
  /// </summary>
  /// <seealso cref="T:FendaVia.Em2s.IIdentifiable{System.Guid}" />
  public interface INameableObject
  {
    /// <summary>
    /// Gets the name.
    /// </summary>
    /// <value>
    /// The name.
    /// </value>
    string Name { get; }
  }
}

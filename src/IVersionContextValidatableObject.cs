/*
 * Obsolete validation against a version's entities, which are passed as a read-only list,
 * returning the errors found. IConfigurationVersionValidatableObject replaces it by passing a
 * context that holds the entity set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace FendaVia.Em2s
{
  [Obsolete("Use the IConfigurationVersionValidatableObject interface instead.")]
  public interface IVersionContextValidatableObject
  {
    [Obsolete("Use the IConfigurationVersionValidatableObject interface instead.")]
    IEnumerable<ObjectValidationError> ValidateVersionContext(ReadOnlyCollection<IEntityBase> entities);
  }
}

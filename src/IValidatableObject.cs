/*
 * Obsolete self-validation that returns errors as a sequence; IContextualValidatableObject instead
 * reports errors through a context.
 */
using FendaVia.Em2s.Configuration;
using System;
using System.Collections.Generic;

namespace FendaVia.Em2s
{
  [Obsolete("Use the IContextualValidatableObject interface instead.")]
  public interface IValidatableObject
  {
    [Obsolete("Use the IContextualValidatableObject interface instead.")]
    IEnumerable<ObjectValidationError> Validate();
  }
}

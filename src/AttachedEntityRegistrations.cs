/*
 * Holds attached entity registration configurations as lists keyed by type.
 */
using System;
using System.Collections.Generic;

namespace FendaVia.Em2s;

/// <summary>
/// Adds no members of its own, so Dictionary rules apply.
/// </summary>
internal class AttachedEntityRegistrations : Dictionary<Type, List<BaseAttachedEntityRegistrationConfiguration>>
{
}

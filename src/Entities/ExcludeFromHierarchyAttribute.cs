/*
 * A data-free marker for properties. It applies once per property and is inherited by overrides.
 */
using System;

namespace FendaVia.Em2s.Entities;

[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
public sealed class ExcludeFromHierarchyAttribute : Attribute
{
    public ExcludeFromHierarchyAttribute()
    { }
}

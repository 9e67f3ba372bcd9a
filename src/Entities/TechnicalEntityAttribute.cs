/*
 * A data-free marker for classes. It applies once per class and is inherited by derived classes.
 */
using System;

namespace FendaVia.Em2s.Entities;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
public sealed class TechnicalEntityAttribute : Attribute
{
    public TechnicalEntityAttribute()
    { }
}

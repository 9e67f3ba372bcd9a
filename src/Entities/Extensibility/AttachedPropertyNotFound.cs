/*
 * An exception for an entity that lacks an attached property of the given type. The message names
 * the type, the entity's name and its id.
 */
using System;

namespace FendaVia.Em2s.Entities.Extensibility;

public class AttachedPropertyNotFound<TAttachedProperty>(EntityBase entity) : Exception($"No attached property of type {typeof(TAttachedProperty)} was found on entity {entity.Name} ({entity.Id})")
    where TAttachedProperty : AttachedProperty
{ }

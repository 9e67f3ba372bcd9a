/*
 * Gives attached properties a typed Entity accessor that casts the inherited base entity to
 * TEntity.
 */
namespace FendaVia.Em2s;

using System.Runtime.Serialization;

[DataContract(Name = "AttachedPropertyOf{0}", Namespace = "http://schemas.vendor.example/platform/1.0.0")]
public abstract class AttachedProperty<TEntity> : AttachedProperty
{
    public TEntity Entity => (TEntity)(object)base.Entity;
}

/*
 * Describes one reflected field as member metadata, passing its declared type to the base and
 * reading or writing its value on a given object through reflection.
 */
namespace FendaVia.Em2s.Metadata;

using System.Reflection;

/// <summary>
/// Metadata for a field of a type.
/// </summary>
public sealed class FieldMetadata : MemberMetadata
{
    private readonly FieldInfo field;

    internal FieldMetadata(ModelMetadata model, FieldInfo field) : base(model, field, field.FieldType)
    {
        ValidationHelper.IsNotNull(model, nameof(model));
        ValidationHelper.IsNotNull(field, nameof(field));

        this.field = field;
    }

    public override object GetValue(object obj)
    {
        // For a static field the reflection call ignores the object, so null may be passed.
        return this.field.GetValue(obj);
    }

    public override void SetValue(object obj, object value)
    {
        this.field.SetValue(obj, value);
    }
}

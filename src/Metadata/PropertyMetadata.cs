/*
 * Property-backed member metadata. It reads the configuration and execution persistence attributes
 * once at construction, then delegates value access to the reflected PropertyInfo, passing no
 * index arguments.
 */
namespace FendaVia.Em2s.Metadata;

using System.Reflection;

public sealed class PropertyMetadata : MemberMetadata
{
    private readonly PropertyInfo property;
    private readonly bool isConfigurationPersistable;
    private readonly bool isExecutionPersistable;

    internal PropertyMetadata(ModelMetadata model, PropertyInfo property) : base(model, property, property.PropertyType)
    {
        ValidationHelper.IsNotNull(model, nameof(model));
        ValidationHelper.IsNotNull(property, nameof(property));

        this.property = property;
        this.isConfigurationPersistable = AttributesCache.IsDefined(property, typeof(Configuration.ConfigurationPersistableAttribute), true);
        this.isExecutionPersistable = AttributesCache.IsDefined(property, typeof(Execution.ExecutionPersistableAttribute), true);
    }

    public bool IsExecutionPersistable => this.isExecutionPersistable;

    public bool IsConfigurationPersistable => this.isConfigurationPersistable;

    public override object GetValue(object obj)
    {
        // Reflection throws if the property has no getter.
        return this.property.GetValue(obj, null);
    }

    public override void SetValue(object obj, object value)
    {
        // No conversion is done: the value must be assignable to the property type, and reflection
        // throws on a mismatch or when the property has no setter.
        this.property.SetValue(obj, value, null);
    }
}

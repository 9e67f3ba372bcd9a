namespace FendaVia.Em2s;

/// <summary>
/// Specifies the standard physical quantity to convert to.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class StandardQuantityAttribute : Attribute
{
    /// <summary>
    /// Initializes a new instance of the <see cref="StandardQuantityAttribute"/> class.
    /// </summary>
    /// <param name="quantity">The quantity to convert value to.</param>
    public StandardQuantityAttribute(object quantity)
    {
        // Attribute arguments are typed as object, so the check for an enum value happens here at
        // run time.
        ValidationHelper.IsNotNull(quantity, nameof(quantity));
        ValidationHelper.IsTrue<ArgumentException>(quantity is Enum, nameof(quantity));
        // After the IsTrue check the cast always succeeds, so Quantity is never null.
        this.Quantity = quantity as Enum;
    }

    /// <summary>
    /// Gets the quantity to convert value to.
    /// </summary>
    public Enum Quantity { get; }
}

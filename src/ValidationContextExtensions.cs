using System;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Reflection;

namespace FendaVia.Em2s;

/// <summary>
/// Every overload stores its entry through IValidationContext.AddError. Warnings differ from errors
/// only in ObjectValidationErrorType.
/// </summary>
public static class ValidationContextExtensions
{
    /// <summary>
    /// Adds an error to the valiation context.
    /// </summary>
    /// <param name="context">The context.</param>
    /// <param name="format">A composite format string.</param>
    /// <param name="arguments">An object array that contains zero or more objects to format.</param>
    /// <exception cref="ArgumentNullException"><paramref name="context" />, <paramref name="format" /> or <paramref name="arguments" /> is null.</exception>
    /// <exception cref="ArgumentException"><paramref name="format" /> is empty.</exception>
    /// <exception cref="FormatException"><paramref name="format" /> is not a valid composite format string. -or-The number indicating an argument to format is less than zero, or greater than or equal to the length of the <paramref name="arguments" /> array.</exception>
    public static void AddError(this IValidationContext context, string format, params object[] arguments)
    {
        ValidationHelper.IsNotNull(context, nameof(context));
        ValidationHelper.IsNotNullOrWhiteSpace(format, nameof(format));
        ValidationHelper.IsNotNull(arguments, nameof(arguments));

        // The message is formatted with the current culture, so numbers and dates in the arguments
        // follow the caller's culture settings.
        var error = new ObjectValidationError(ObjectValidationErrorType.Error,
                                                StringHelper.FormatCurrentCulture(format, arguments));

        context.AddError(error);
    }

    /// <summary>
    /// Adds an error to the validation context.
    /// </summary>
    /// <param name="context">The context.</param>
    /// <param name="message">The message.</param>
    /// <exception cref="ArgumentNullException"><paramref name="context" /> or <paramref name="message" /> is null.</exception>
    /// <exception cref="ArgumentException"><paramref name="message" /> is empty.</exception>
    public static void AddError(this IValidationContext context, string message)
    {
        ValidationHelper.IsNotNull(context, nameof(context));
        ValidationHelper.IsNotNullOrWhiteSpace(message, nameof(message));

        var error = new ObjectValidationError(ObjectValidationErrorType.Error, message);

        context.AddError(error);
    }

    /// <summary>
    /// Adds a warning to the validation context.
    /// </summary>
    /// <param name="context">The context.</param>
    /// <param name="format">A composite format string.</param>
    /// <param name="arguments">An object array that contains zero or more objects to format.</param>
    /// <exception cref="ArgumentNullException"><paramref name="context" />, <paramref name="format" /> or <paramref name="arguments" /> is null.</exception>
    /// <exception cref="ArgumentException"><paramref name="format" /> is empty.</exception>
    /// <exception cref="FormatException"><paramref name="format" /> is not a valid composite format string. -or-The number indicating an argument to format is less than zero, or greater than or equal to the length of the <paramref name="arguments" /> array.</exception>
    public static void AddWarning(this IValidationContext context, string format, params object[] arguments)
    {
        ValidationHelper.IsNotNull(context, nameof(context));
        ValidationHelper.IsNotNullOrWhiteSpace(format, nameof(format));
        ValidationHelper.IsNotNull(arguments, nameof(arguments));

        // Warnings are added through AddError as well. The Warning type is what marks them apart
        // from errors.
        var error = new ObjectValidationError(ObjectValidationErrorType.Warning,
                                                StringHelper.FormatCurrentCulture(format, arguments));

        context.AddError(error);
    }

    /// <summary>
    /// Adds a warning to the validation context.
    /// </summary>
    /// <param name="context">The context.</param>
    /// <param name="message">The message.</param>
    /// <exception cref="ArgumentNullException"><paramref name="context" /> or <paramref name="message" /> is null.</exception>
    /// <exception cref="ArgumentException"><paramref name="message" /> is empty.</exception>
    public static void AddWarning(this IValidationContext context, string message)
    {
        ValidationHelper.IsNotNull(context, nameof(context));
        ValidationHelper.IsNotNullOrWhiteSpace(message, nameof(message));

        var error = new ObjectValidationError(ObjectValidationErrorType.Warning, message);

        context.AddError(error);
    }

    /// <summary>
    /// Adds a property error to the validation context.
    /// </summary>
    /// <param name="context">The context.</param>
    /// <param name="propertyInfo">The property information.</param>
    /// <param name="format">A composite format string.</param>
    /// <param name="arguments">An object array that contains zero or more objects to format.</param>
    /// <exception cref="ArgumentNullException"><paramref name="context" />, <paramref name="propertyInfo" />, <paramref name="format" /> or <paramref name="arguments" /> is null.</exception>
    /// <exception cref="ArgumentException"><paramref name="format" /> is empty.</exception>
    /// <exception cref="FormatException"><paramref name="format" /> is not a valid composite format string. -or-The number indicating an argument to format is less than zero, or greater than or equal to the length of the <paramref name="arguments" /> array.</exception>
    public static void AddPropertyError(this IValidationContext context, PropertyInfo propertyInfo, string format,
                                        params object[] arguments)
    {
        ValidationHelper.IsNotNull(context, nameof(context));
        ValidationHelper.IsNotNull(propertyInfo, nameof(propertyInfo));
        ValidationHelper.IsNotNullOrWhiteSpace(format, nameof(format));
        ValidationHelper.IsNotNull(arguments, nameof(arguments));

        // The display name comes from the context's model metadata, not from the property name.
        // The property name is kept alongside it, so both can be used to identify the member.
        LocalizableString displayName = context.ModelMetadata.GetDisplayName(propertyInfo);
        var error = new PropertyObjectValidationError(ObjectValidationErrorType.Error,
                                                        StringHelper.FormatCurrentCulture(format, arguments),
                                                        propertyInfo.Name, (string)displayName);

        context.AddError(error);
    }

    /// <summary>
    /// Adds a property error to the validation context.
    /// </summary>
    /// <param name="context">The context.</param>
    /// <param name="propertyInfo">The property information.</param>
    /// <param name="message">The message.</param>
    /// <exception cref="ArgumentNullException"><paramref name="context" />, <paramref name="propertyInfo" /> or <paramref name="message" /> is null.</exception>
    /// <exception cref="ArgumentException"><paramref name="message" /> is empty.</exception>
    public static void AddPropertyError(this IValidationContext context, PropertyInfo propertyInfo, string message)
    {
        ValidationHelper.IsNotNull(context, nameof(context));
        ValidationHelper.IsNotNull(propertyInfo, nameof(propertyInfo));
        ValidationHelper.IsNotNullOrWhiteSpace(message, nameof(message));

        LocalizableString displayName = context.ModelMetadata.GetDisplayName(propertyInfo);
        var error = new PropertyObjectValidationError(ObjectValidationErrorType.Error, message, propertyInfo.Name,
                                                        (string)displayName);

        context.AddError(error);
    }

    /// <summary>
    /// Adds a property error to the validation context.
    /// </summary>
    /// <typeparam name="TValue">The type of the value.</typeparam>
    /// <param name="context">The context.</param>
    /// <param name="action">The action.</param>
    /// <param name="format">A composite format string.</param>
    /// <param name="arguments">An object array that contains zero or more objects to format.</param>
    /// <exception cref="ArgumentNullException"><paramref name="context" />, <paramref name="action" />, <paramref name="format" /> or <paramref name="arguments" /> is null.</exception>
    /// <exception cref="ArgumentException"><paramref name="format" /> is empty.</exception>
    /// <exception cref="FormatException"><paramref name="format" /> is not a valid composite format string. -or-The number indicating an argument to format is less than zero, or greater than or equal to the length of the <paramref name="arguments" /> array.</exception>
    public static void AddPropertyError<TValue>(this IValidationContext context, Expression<Func<TValue>> action,
                                                string format, params object[] arguments)
    {
        ValidationHelper.IsNotNull(context, nameof(context));
        ValidationHelper.IsNotNull(action, nameof(action));
        ValidationHelper.IsNotNullOrWhiteSpace(format, nameof(format));
        ValidationHelper.IsNotNull(arguments, nameof(arguments));

        // The lambda must be a property access, for example () => Name. The property resolved from
        // it carries the message.
        PropertyInfo propertyInfo = ReflectionHelper.GetProperty(action);
        AddPropertyError(context, propertyInfo, format, arguments);
    }

    /// <summary>
    /// Adds an error to the validation context.
    /// </summary>
    /// <typeparam name="TValue">The type of the value.</typeparam>
    /// <param name="context">The context.</param>
    /// <param name="action">The action.</param>
    /// <param name="message">The message.</param>
    /// <exception cref="ArgumentNullException"><paramref name="context" />, <paramref name="action" /> or <paramref name="message" /> is null.</exception>
    /// <exception cref="ArgumentException">The <paramref name="message" /> is empty.</exception>
    public static void AddPropertyError<TValue>(this IValidationContext context, Expression<Func<TValue>> action,
                                                string message)
    {
        ValidationHelper.IsNotNull(context, nameof(context));
        ValidationHelper.IsNotNull(action, nameof(action));
        ValidationHelper.IsNotNullOrWhiteSpace(message, nameof(message));

        PropertyInfo propertyInfo = ReflectionHelper.GetProperty(action);
        AddPropertyError(context, propertyInfo, message);
    }

    /// <summary>
    /// Adds a required property error to the validation context.
    /// </summary>
    /// <param name="context">The context.</param>
    /// <param name="property">The property.</param>
    /// <exception cref="ArgumentNullException"><paramref name="context" /> or <paramref name="property" /> is null.</exception>
    public static void AddRequiredPropertyError(this IValidationContext context, PropertyInfo property)
    {
        ValidationHelper.IsNotNull(context, nameof(context));
        ValidationHelper.IsNotNull(property, nameof(property));

        // The default RequiredAttribute message is reused, so required-field errors read the same
        // as the built-in DataAnnotations message.
        var requiredAttribute = new RequiredAttribute();
        string message = requiredAttribute.FormatErrorMessage((string)context.ModelMetadata.GetDisplayName(property));
        AddPropertyError(context, property, message);
    }

    /// <summary>
    /// Adds a required property error to the validation context.
    /// </summary>
    /// <typeparam name="TValue">The type of the value.</typeparam>
    /// <param name="context">The context.</param>
    /// <param name="property">The property.</param>
    /// <exception cref="ArgumentNullException"><paramref name="context" /> or <paramref name="property" /> is null.</exception>
    public static void AddRequiredPropertyError<TValue>(this IValidationContext context,
                                                        Expression<Func<TValue>> property)
    {
        ValidationHelper.IsNotNull(context, nameof(context));
        ValidationHelper.IsNotNull(property, nameof(property));

        PropertyInfo propertyInfo = ReflectionHelper.GetProperty(property);
        context.AddRequiredPropertyError(propertyInfo);
    }

    /// <summary>
    /// Adds a property warning to the validation context.
    /// </summary>
    /// <param name="context">The context.</param>
    /// <param name="propertyInfo">The property information.</param>
    /// <param name="format">A composite format string.</param>
    /// <param name="arguments">An object array that contains zero or more objects to format.</param>
    /// <exception cref="ArgumentNullException"><paramref name="context" />, <paramref name="propertyInfo" />, <paramref name="format" /> or <paramref name="arguments" /> is null.</exception>
    /// <exception cref="ArgumentException"><paramref name="format" /> is empty.</exception>
    /// <exception cref="FormatException"><paramref name="format" /> is not a valid composite format string. -or-The number indicating an argument to format is less than zero, or greater than or equal to the length of the <paramref name="arguments" /> array.</exception>
    public static void AddPropertyWarning(this IValidationContext context, PropertyInfo propertyInfo, string format,
                                            params object[] arguments)
    {
        ValidationHelper.IsNotNull(context, nameof(context));
        ValidationHelper.IsNotNull(propertyInfo, nameof(propertyInfo));
        ValidationHelper.IsNotNullOrWhiteSpace(format, nameof(format));
        ValidationHelper.IsNotNull(arguments, nameof(arguments));

        LocalizableString displayName = context.ModelMetadata.GetDisplayName(propertyInfo);
        var error = new PropertyObjectValidationError(ObjectValidationErrorType.Warning,
                                                        StringHelper.FormatCurrentCulture(format, arguments),
                                                        propertyInfo.Name, (string)displayName);

        context.AddError(error);
    }

    /// <summary>
    /// Adds a property warning to the validation context.
    /// </summary>
    /// <param name="context">The context.</param>
    /// <param name="propertyInfo">The property information.</param>
    /// <param name="message">The message.</param>
    /// <exception cref="ArgumentNullException"><paramref name="context" />, <paramref name="propertyInfo" /> or <paramref name="message" /> is null.</exception>
    /// <exception cref="ArgumentException"><paramref name="message" /> is empty.</exception>
    public static void AddPropertyWarning(this IValidationContext context, PropertyInfo propertyInfo, string message)
    {
        ValidationHelper.IsNotNull(context, nameof(context));
        ValidationHelper.IsNotNull(propertyInfo, nameof(propertyInfo));
        ValidationHelper.IsNotNullOrWhiteSpace(message, nameof(message));

        LocalizableString displayName = context.ModelMetadata.GetDisplayName(propertyInfo);
        var error = new PropertyObjectValidationError(ObjectValidationErrorType.Warning, message, propertyInfo.Name,
                                                        (string)displayName);

        context.AddError(error);
    }

    /// <summary>
    /// Adds a property warning to the validation context.
    /// </summary>
    /// <typeparam name="TValue">The type of the value.</typeparam>
    /// <param name="context">The context.</param>
    /// <param name="action">The action.</param>
    /// <param name="format">A composite format string.</param>
    /// <param name="arguments">An object array that contains zero or more objects to format.</param>
    /// <exception cref="ArgumentNullException"><paramref name="context" />, <paramref name="action" />, <paramref name="format" /> or <paramref name="arguments" /> is null.</exception>
    /// <exception cref="FormatException"><paramref name="format" /> is not a valid composite format string. -or-The number indicating an argument to format is less than zero, or greater than or equal to the length of the <paramref name="arguments" /> array.</exception>
    /// <exception cref="ArgumentException"><paramref name="format" /> is empty.</exception>
    public static void AddPropertyWarning<TValue>(this IValidationContext context, Expression<Func<TValue>> action,
                                                    string format, params object[] arguments)
    {
        ValidationHelper.IsNotNull(context, nameof(context));
        ValidationHelper.IsNotNull(action, nameof(action));
        ValidationHelper.IsNotNullOrWhiteSpace(format, nameof(format));
        ValidationHelper.IsNotNull(arguments, nameof(arguments));

        PropertyInfo propertyInfo = ReflectionHelper.GetProperty(action);
        AddPropertyWarning(context, propertyInfo, format, arguments);
    }

    /// <summary>
    /// Adds a property warning to the validation context.
    /// </summary>
    /// <typeparam name="TValue">The type of the value.</typeparam>
    /// <param name="context">The context.</param>
    /// <param name="action">The action.</param>
    /// <param name="message">The message.</param>
    /// <exception cref="ArgumentNullException"><paramref name="context" />, <paramref name="action" /> or <paramref name="message" /> is null.</exception>
    /// <exception cref="ArgumentException"><paramref name="message" /> is empty.</exception>
    public static void AddPropertyWarning<TValue>(this IValidationContext context, Expression<Func<TValue>> action,
                                                    string message)
    {
        ValidationHelper.IsNotNull(context, nameof(context));
        ValidationHelper.IsNotNull(action, nameof(action));
        ValidationHelper.IsNotNullOrWhiteSpace(message, nameof(message));

        PropertyInfo propertyInfo = ReflectionHelper.GetProperty(action);
        AddPropertyWarning(context, propertyInfo, message);
    }

    /// <summary>
    /// Adds a property null warning to the validation context.
    /// </summary>
    /// <typeparam name="TValue">The type of the value.</typeparam>
    /// <param name="context">The context.</param>
    /// <param name="property">The property.</param>
    /// <exception cref="ArgumentNullException"><paramref name="context" /> or <paramref name="property" /> is null.</exception>
    public static void AddPropertyNullWarning<TValue>(this IValidationContext context,
                                                        Expression<Func<TValue>> property)
    {
        ValidationHelper.IsNotNull(context, nameof(context));
        ValidationHelper.IsNotNull(property, nameof(property));

        // The text is the same as the required error, but it is recorded as a warning, not an
        // error.
        var requiredAttribute = new RequiredAttribute();
        PropertyInfo propertyInfo = ReflectionHelper.GetProperty(property);
        // This passes the expression, so the property is resolved a second time inside
        // AddPropertyWarning.
        context.AddPropertyWarning(property,
                                    requiredAttribute.FormatErrorMessage(context.ModelMetadata
                                                                                .GetDisplayName(propertyInfo).Value));
    }
}

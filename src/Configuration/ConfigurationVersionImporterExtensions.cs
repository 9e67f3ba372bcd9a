using System.Diagnostics.Contracts;
using System.Linq.Expressions;
using System.Reflection;

namespace FendaVia.Em2s.Configuration;

/// <summary>
/// Provides extension methods for configuration version importers.
/// </summary>
public static class ConfigurationVersionImporterExtensions
{
    /// <summary>
    /// Declares that there should be no entities of the specified type in the configuration version.
    /// </summary>
    /// <typeparam name="TEntity">
    /// The type of entity to declare.
    /// </typeparam>
    /// <param name="context">
    /// The context providing information about the configuration version change importation process.
    /// </param>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="context"/> is <see langword="null"/>.
    /// </exception>
    /// <exception cref="ArgumentException">
    /// <para>The generic type parameter <typeparamref name="TEntity"/> is an abstract class or an interface.</para>
    /// <para>-or-</para>
    /// <para><paramref name="context"/> contains an entity instance of type <typeparamref name="TEntity"/>.</para>
    /// </exception>
    public static void AddNoEntity<TEntity>(
        this IConfigurationVersionImportationContext context)
        where TEntity : class
    {
        // Checks at compile-time type level; the context again requires a concrete class.
        ValidationHelper.IsNotNull(context);
        ContractReboot.Requires<ArgumentException>(!typeof(TEntity).IsAbstract);

        context.AddNoEntity(typeof(TEntity));
    }

    /// <summary>
    /// Resolves a reference from the specified entity to another entity identified by the specified unique identifier.
    /// The reference is specified with a property or an item from a collection within the entity object.
    /// </summary>
    /// <typeparam name="TEntity">
    /// The type of entity object contained in <paramref name="context"/> from where the reference
    /// is coming from (source).
    /// </typeparam>
    /// <typeparam name="TReference">
    /// The type of entity reference that is being resolved.
    /// </typeparam>
    /// <param name="context">
    /// The context providing information about the configuration version change importation process.
    /// </param>
    /// <param name="fromEntity">
    /// The entity object that has an <see cref="IEntityReference"/> property field that is being resolved.
    /// </param>
    /// <param name="fromReference">
    /// An expression that specifies the an <see cref="IEntityReference"/> field from entity <paramref name="fromEntity"/>
    /// that is being resolved. The expression specifies a property in the <typeparamref name="TEntity"/>
    /// object, where the property type is an <see cref="IEntityReference"/> object or an item in
    /// a collection that is an <see cref="IEntityReference"/> object.
    /// </param>
    /// <param name="toReferenceId">
    /// The unique identifier of the entity that is being referenced to resolve the reference.
    /// </param>
    /// <exception cref="ArgumentNullException">
    /// <para><paramref name="context"/> is <see langword="null"/>.</para>
    /// <para>-or-</para>
    /// <para><paramref name="fromEntity"/> is <see langword="null"/>.</para>
    /// <para>-or-</para>
    /// <para><paramref name="fromReference"/> is <see langword="null"/>.</para>
    /// </exception>
    /// <exception cref="ArgumentException">
    /// <para><paramref name="context"/> does not contain the entity object <paramref name="fromEntity"/>.</para>
    /// <para>-or-</para>
    /// <para>The <see cref="Guid.Empty"/> value was specified for <paramref name="toReferenceId"/>.</para>
    /// </exception>
    public static void ResolveEntityReferenceTo<TEntity, TReference>(
        this IConfigurationVersionImportationContext context,
        TEntity fromEntity,
        Expression<Func<TEntity, TReference>> fromReference,
        Guid toReferenceId)
        where TEntity : EntityBase
        where TReference : IEntityBase
    {
        ValidationHelper.IsNotNull(context);
        ValidationHelper.IsNotNull(fromEntity);
        // The source entity must already be added to the context before its references can be
        // resolved.
        ValidationHelper.IsTrue<ArgumentException>(
            context.Entities.Contains(fromEntity),
            nameof(context.Entities));
        // Guid.Empty is rejected as a target identifier.
        ValidationHelper.IsValidId(toReferenceId);

        // Getting the reference may grow a collection on the entity before the resolver runs.
        context.ResolveEntityReferenceTo(
            fromEntity,
            GetEntityReferenceFromProperty(fromEntity, fromReference),
            toReferenceId);
    }

    /// <summary>
    /// Resolves a reference from the specified entity to another entity identified by the specified unique identifier.
    /// The reference is specified with a property or an item from a collection within the entity object.
    /// </summary>
    /// <typeparam name="TEntity">
    /// The type of entity object contained in <paramref name="context"/> from where the reference
    /// is coming from (source).
    /// </typeparam>
    /// <typeparam name="TReference">
    /// The type of entity reference that is being resolved.
    /// </typeparam>
    /// <param name="context">
    /// The context providing information about the configuration version change importation process.
    /// </param>
    /// <param name="fromEntity">
    /// The entity object that has an <see cref="IEntityReference"/> property field that is being resolved.
    /// </param>
    /// <param name="fromCollection">
    /// A lambda expression that specifies a property in the <typeparamref name="TEntity"/>
    /// object to get a collection of entities (source). The reference that will be resolved is specified
    /// with the collection item index.
    /// </param>
    /// <param name="toReferenceId">
    /// The unique identifier of the entity that is being referenced to resolve the reference.
    /// </param>
    /// <exception cref="ArgumentNullException">
    /// <para><paramref name="context"/> is <see langword="null"/>.</para>
    /// <para>-or-</para>
    /// <para><paramref name="fromEntity"/> is <see langword="null"/>.</para>
    /// <para>-or-</para>
    /// <para><paramref name="fromCollection"/> is <see langword="null"/>.</para>
    /// </exception>
    /// <exception cref="ArgumentException">
    /// <para><paramref name="context"/> does not contain the entity object <paramref name="fromEntity"/>.</para>
    /// <para>-or-</para>
    /// <para>The <see cref="Guid.Empty"/> value was specified for <paramref name="toReferenceId"/>.</para>
    /// </exception>
    public static void ResolveEntityReferenceTo<TEntity, TReference>(
        this IConfigurationVersionImportationContext context,
        TEntity fromEntity,
        Expression<Func<TEntity, IList<TReference>>> fromCollection,
        Guid toReferenceId)
        where TEntity : EntityBase
        where TReference : IEntityBase
    {
        ValidationHelper.IsNotNull(context);
        ValidationHelper.IsNotNull(fromEntity);
        ValidationHelper.IsTrue<ArgumentException>(
            context.Entities.Contains(fromEntity),
            nameof(context.Entities));
        ValidationHelper.IsValidId(toReferenceId);

        // With a collection expression and no index, a new null slot is appended and that slot is
        // resolved.
        context.ResolveEntityReferenceTo(
            fromEntity,
            GetEntityReferenceFromProperty(fromEntity, fromCollection),
            toReferenceId);
    }

    /// <summary>
    /// Supports two shapes: a property path ending in a reference or collection property, and an
    /// indexer call on a collection property, such as e =&gt; e.Items[2].
    /// </summary>
    private static IEntityReference GetEntityReferenceFromProperty<TEntity>(
        TEntity entity,
        LambdaExpression expression)
        where TEntity : EntityBase
    {
        // Casts such as boxing to TReference are stripped so the member or call underneath can be
        // examined.
        Expression referenceExpression = RemoveCastOperator(expression.Body);
        if (referenceExpression is not MemberExpression referenceMemberExpression)
        {
            // Anything that is neither a member access nor a method call throws an invalid cast
            // here.
            var callExpression = (MethodCallExpression)referenceExpression;

            PropertyInfo? itemProperty = callExpression.Method.ReflectedType!.GetProperty("Item");
            if (itemProperty == null)
            {
                throw new ArgumentException(ConfigurationResources.ReferenceExpressionIsNotEntityReference, "reference");
            }

            // The indexer must be called directly on a property, such as e.Items, not on a method
            // result.
            referenceMemberExpression = callExpression.Object as MemberExpression;
            if (referenceMemberExpression == null)
            {
                throw new ArgumentException(
                    ConfigurationResources.ReferenceExpressionIsNotEntityReference,
                    "reference");
            }

            var referenceProperty = referenceMemberExpression.Member as PropertyInfo;
            if (referenceProperty == null)
            {
                throw new ArgumentException(
                    ConfigurationResources.ReferenceExpressionIsNotEntityReference,
                    "reference");
            }

            // A null result means the property was not found.
            PropertyInfo referencePropertyInfo = ReflectionHelper.GetPropertyFromDataMemberName(
                referenceProperty.ReflectedType!, referenceProperty.Name);
            if (referencePropertyInfo == null)
            {
                throw new ArgumentException(
                    StringHelper.FormatCurrentCulture(ConfigurationResources.EntityReferencePropertyNotFound,
                        referenceProperty.Name, referenceProperty.ReflectedType),
                    "reference");
            }

            if (!TypeHelper.IsEntityCollection(referencePropertyInfo.PropertyType))
            {
                throw new ArgumentException(ConfigurationResources.ReferenceExpressionIsNotEntityReference, "reference");
            }

            // Get the index value.
            int index = Expression.Lambda<Func<int>>(
                callExpression.Arguments[0]).Compile().Invoke();
            // Evaluates the object owning the collection property and takes the reference at the
            // index, padding the collection if needed.
            return GetEntityReferenceFromCollection(
                Expression.Lambda(
                    typeof(Func<,>).MakeGenericType(expression.Parameters[0].Type, typeof(object)),
                    ((MemberExpression)callExpression.Object!).Expression,
                    expression.Parameters).Compile().DynamicInvoke(entity),
                    referencePropertyInfo,
                    index);
        }

        var property = referenceMemberExpression.Member as PropertyInfo;

        if (property == null)
        {
            throw new ArgumentException(ConfigurationResources.ReferenceExpressionIsNotEntityReference, "reference");
        }

        // The path is compiled with an object return so owners of any type can be read.
        Type functionType = typeof(Func<,>).MakeGenericType(expression.Parameters[0].Type, typeof(object));

        object? parent;
        try
        {
            // Exceptions thrown while walking the path, such as a null link, come wrapped and are
            // rethrown as ArgumentException with the inner cause.
            parent = Expression.Lambda(
                functionType, referenceMemberExpression.Expression, expression.Parameters).Compile().DynamicInvoke(entity);
        }
        catch (TargetInvocationException ex)
        {
            throw new ArgumentException(
                StringHelper.FormatCurrentCulture(
                    ConfigurationResources.UnableToGetEntityReferenceFromPropertyPathWithInnerException,
                    expression.Body),
                "reference",
                ex.InnerException);
        }

        // A path that evaluates to null has no owner from which to read the reference.
        if (parent == null)
        {
            throw new ArgumentException(
                StringHelper.FormatCurrentCulture(ConfigurationResources.UnableToGetEntityReferenceFromPropertyPath,
                    expression.Body),
                "reference");
        }

        // The property is looked up on the runtime type of the owner, which may differ from the
        // declared type.
        PropertyInfo propertyInfo = ReflectionHelper.GetPropertyFromDataMemberName(parent.GetType(), property.Name);
        if (propertyInfo == null)
        {
            throw new ArgumentException(
                StringHelper.FormatCurrentCulture(ConfigurationResources.EntityReferencePropertyNotFound,
                    property.Name, property.ReflectedType));
        }

        // If it is an entity collection, get the entity reference collection.
        if (TypeHelper.IsEntityCollection(propertyInfo.PropertyType))
        {
            return GetEntityReferenceFromCollection(parent, propertyInfo);
        }

        // Otherwise the property's value is taken to be the reference itself.
        return (IEntityReference)propertyInfo.GetValue(parent, null)!;
    }

    /// <summary>
    /// Unwraps nested unary nodes, so a double cast is removed too.
    /// </summary>
    private static Expression RemoveCastOperator(Expression expression)
    {
        if (expression is UnaryExpression unaryExpression)
        {
            return RemoveCastOperator(unaryExpression.Operand);
        }

        return expression;
    }

    private static IEntityReference GetEntityReferenceFromCollection(
        object @object,
        PropertyInfo property,
        int? index = null)
    {
        var collectionInterface = (IEntityCollection)property.GetValue(@object, null)!;

        // If the index is not specified, add a null value to the collection and use its index.
        if (!index.HasValue)
        {
            collectionInterface.Add(null);
            index = collectionInterface.EntityReferenceCollection.Count - 1;
        }
        else if (index.Value >= collectionInterface.EntityReferenceCollection.Count)
        {
            // Add null values up to the specified index.
            for (int i = collectionInterface.EntityReferenceCollection.Count; i <= index; i++)
            {
                collectionInterface.Add(null);
            }
        }

        return (IEntityReference)collectionInterface.EntityReferenceCollection[index.Value]!;
    }
}

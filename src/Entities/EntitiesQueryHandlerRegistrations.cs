using System;

namespace FendaVia.Em2s.Entities
{
    /// <summary>
    /// Makes the registrations of the query handlers of the <see cref="IEntityService"/> from their
    /// types.
    /// </summary>
    internal static class EntitiesQueryHandlerRegistrations
    {
        /// <summary>
        /// Gets the registration of a handler type: the query type and the entity type of the
        /// <see cref="EntitiesQueryHandler{TQuery, TEntity}"/> it derives from. A generic type
        /// definition whose type parameter is the entity type serves every entity type.
        /// </summary>
        /// <param name="handlerType">The type.</param>
        /// <returns>The registration, or <see langword="null"/> when the type is not a query handler.</returns>
        public static EntitiesQueryHandlerRegistration From(Type handlerType)
        {
            ValidationHelper.IsNotNull(handlerType, nameof(handlerType));

            for (Type type = handlerType; type != null; type = type.BaseType)
            {
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(EntitiesQueryHandler<,>))
                {
                    Type[] arguments = type.GetGenericArguments();
                    return new EntitiesQueryHandlerRegistration(arguments[0], arguments[1], handlerType);
                }
            }

            return null;
        }
    }
}

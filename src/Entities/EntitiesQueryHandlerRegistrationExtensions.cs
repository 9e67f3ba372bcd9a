using System;

namespace FendaVia.Em2s.Entities
{
    /// <summary>
    /// Registers the query handlers of the <see cref="IEntityService"/>.
    /// </summary>
    public static class EntitiesQueryHandlerRegistrationExtensions
    {
        /// <summary>
        /// Registers a query handler: a type deriving from
        /// <see cref="EntitiesQueryHandler{TQuery, TEntity}"/>, or a generic type definition whose
        /// type parameter is the entity type (it then serves every entity type). The application
        /// creates it in the scope of each query.
        /// </summary>
        /// <param name="registration">The registration of the application's services, such as a module's.</param>
        /// <param name="handlerType">The type of the handler.</param>
        /// <exception cref="ArgumentException"><paramref name="handlerType"/> is not a query handler.</exception>
        public static void RegisterEntitiesQueryHandler(this IServiceRegistration registration, Type handlerType)
        {
            ValidationHelper.IsNotNull(registration, nameof(registration));
            ValidationHelper.IsNotNull(handlerType, nameof(handlerType));

            if (GetRegistration(handlerType) == null)
            {
                throw new ArgumentException($"The type {handlerType.Name} is not a query handler (it does not derive from EntitiesQueryHandler<TQuery, TEntity>).", nameof(handlerType));
            }

            registration.RegisterService(handlerType, handlerType);
        }

        /// <summary>
        /// Gets the registration of a handler type: the query type and the entity type of the
        /// <see cref="EntitiesQueryHandler{TQuery, TEntity}"/> it derives from.
        /// </summary>
        /// <param name="handlerType">The type.</param>
        /// <returns>The registration, or <see langword="null"/> when the type is not a query handler.</returns>
        internal static EntitiesQueryHandlerRegistration GetRegistration(Type handlerType)
        {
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

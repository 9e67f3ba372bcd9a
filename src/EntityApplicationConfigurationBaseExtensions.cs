/*
 * Generic convenience wrappers that turn type arguments into Type values and forward them to the
 * configuration's Type-based registration methods. Each one rejects a null configuration, and
 * where one is taken a null tag, before forwarding.
 */
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s
{
    /// <summary>
    ///     Provides extensions methods for <see cref="EntityApplicationConfigurationBase" />
    /// </summary>
    public static class EntityApplicationConfigurationBaseExtensions
    {
        /// <summary>
        ///   See <see cref="EntityApplicationModuleConfigurationBase.RegisterAttachedProperty{TEntity,TAttachedProperty}" />.
        /// </summary>
        public static void RegisterAttachedProperty<TEntity, TAttachedProperty>(this EntityApplicationConfigurationBase configuration)
            where TAttachedProperty : AttachedProperty
        {
            // Checked here because an extension method can be called on a null reference without a
            // NullReferenceException being raised at the call.
            ValidationHelper.IsNotNull(configuration, nameof(configuration));

            // TEntity has no constraint, so the entity-type rule is applied by the called method.
            // The constraint also lets typeof(AttachedProperty) itself through, but the called
            // method then rejects it because it requires a strict subclass.
            configuration.RegisterAttachedProperty(typeof(TEntity), typeof(TAttachedProperty));
        }

        /// <summary>
        ///   See <see cref="EntityApplicationModuleConfigurationBase.RegisterAttachedEntity{TEntity,TAttachedEntity}" />.
        /// </summary>
        public static void RegisterAttachedEntity<TEntity, TAttachedEntity>(this EntityApplicationConfigurationBase configuration, AttachedEntityTag tag,
                                                                            Action<AttachedEntityConfigurationContext<TAttachedEntity>>? configurationAction = null)
            where TEntity : EntityBase where TAttachedEntity : EntityBase
        {
            ValidationHelper.IsNotNull(configuration, nameof(configuration));
            ValidationHelper.IsNotNull(tag, nameof(tag));

            // TAttachedEntity is passed along through the action's type, so the stored
            // configuration is built for that attached entity type.
            configuration.RegisterAttachedEntity(typeof(TEntity), tag, configurationAction);
        }

        /// <summary>
        ///   See <see cref="EntityApplicationModuleConfigurationBase.RegisterAttachedScalarTimeSeries{TEntity}" />.
        /// </summary>
        public static void RegisterAttachedScalarTimeSeries<TEntity>(this EntityApplicationConfigurationBase configuration, AttachedEntityTag tag,
                                                                     Enum? defaultQuantity = null,
                                                                     Action<AttachedEntityConfigurationContext<ScalarTimeSeries>>? configurationAction = null)
            where TEntity : EntityBase
        {
            ValidationHelper.IsNotNull(configuration, nameof(configuration));
            ValidationHelper.IsNotNull(tag, nameof(tag));

            // The default quantity and the action are passed through unchanged and may both be
            // null.
            configuration.RegisterAttachedScalarTimeSeries(typeof(TEntity), tag, defaultQuantity, configurationAction);
        }
    }
}

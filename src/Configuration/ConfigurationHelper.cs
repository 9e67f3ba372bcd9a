/*
 * Copies member values from a changed entity onto an existing entity through
 * ObjectHelper.ApplyValues. The two methods differ only in the visitor context passed, which
 * decides which members are copied.
 */
namespace FendaVia.Em2s.Configuration
{
    /// <summary>
    /// Classe utilitaire pour la configuration.
    /// </summary>
    public static class ConfigurationHelper
    {
        public static void ApplyDataMemberValues<TEntity>(TEntity entity, TEntity changed) where TEntity : class, IEntityBase
        {
            ValidationHelper.IsNotNull(entity, "entity");
            ValidationHelper.IsNotNull(changed, "changed");

            ObjectHelper.ApplyValues(entity, changed, DataMemberObjectVisitorContext.Instance);
        }

        public static void ApplyDataMemberOrConfigurationPersistableValues<TEntity>(TEntity entity, TEntity changed) where TEntity : class, IEntityBase
        {
            // Both arguments are checked before anything is copied, so a null argument leaves
            // entity untouched.
            ValidationHelper.IsNotNull(entity, "entity");
            ValidationHelper.IsNotNull(changed, "changed");

            ObjectHelper.ApplyValues(entity, changed, DataMemberOrConfigurationPersistableObjectVisitorContext.Instance);
        }
    }
}

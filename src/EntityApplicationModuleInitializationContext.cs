using System.Linq.Expressions;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Provides information available to modules during a certain stage of the application initialization process that is based in entities metadata.
    /// </summary>
    public class EntityApplicationModuleInitializationContext : EntityApplicationModuleConfigurationBase
    {
        #region Constructors

        /// <summary>
        ///   Initializes a new instance of the <see cref="EntityApplicationModuleInitializationContext" />.
        /// </summary>
        public EntityApplicationModuleInitializationContext(EntityApplicationConfigurationBase configuration)
            : base(configuration)
        {
            // The base constructor performs the same null check.
            ValidationHelper.IsNotNull(configuration, nameof(configuration));
        }

        #endregion
    }
}

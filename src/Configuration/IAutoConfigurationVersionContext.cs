using System;

namespace FendaVia.Em2s.Configuration
{
    /// <summary>
    /// Context of the auto-configuration process. It provides information and feedback to the process.
    /// The process can use this context to add, update and delete entities.
    /// </summary>
    public interface IAutoConfigurationVersionContext : IServiceProvider
    {
        /// <summary>
        /// Read-only view; changes go through AddEntity, UpdateEntity and DeleteEntity, not this
        /// set.
        /// </summary>
        ReadOnlyEntitySet Entities { get; }

        IProgress Progress { get; }


        void AddEntity(EntityBase entity);

        void DeleteEntity(EntityBase entity);

        void UpdateEntity(EntityBase entity);
    }
}

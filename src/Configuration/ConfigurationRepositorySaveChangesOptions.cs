/*
 * Options for one repository save: a progress sink, three events and an internal saving context.
 * Progress defaults to Progress.None and its setter rejects null. The events are raised only
 * through the internal On methods, with these options as the sender.
 */
using System;

namespace FendaVia.Em2s.Configuration
{
    public sealed class ConfigurationRepositorySaveChangesOptions
    {
        private IProgress progress;

        public ConfigurationRepositorySaveChangesOptions()
        {
            progress = FendaVia.Em2s.Progress.None;
        }

        /// <summary>
        /// Raised through OnEntityAdded with the added entity.
        /// </summary>
        public event EventHandler<EntityBase> EntityAdded;

        public event EventHandler<EntityBase> EntityDeleted;

        public event EventHandler<EntityBase> EntityUpdated;

        public IProgress Progress
        {
            get
            {
                return progress;
            }
            set
            {
                ValidationHelper.IsNotNull(value, nameof(value));
                progress = value;
            }
        }

        internal IConfigurationRepositoryEntitySavingContext Context { get; set; }

        /// <summary>
        /// The handler is copied to a local before the null check, so removing the last handler
        /// between check and invoke cannot cause a NullReferenceException.
        /// </summary>
        internal void OnEntityAdded(EntityBase e)
        {
            var handler = EntityAdded;
            if(handler != null)
                handler.Invoke(this, e);
        }

        internal void OnEntityDeleted(EntityBase e)
        {
            var handler = EntityDeleted;
            if (handler != null)
                handler.Invoke(this, e);
        }

        internal void OnEntityUpdated(EntityBase e)
        {
            var handler = EntityUpdated;
            if (handler != null)
                handler.Invoke(this, e);
        }
    }
}

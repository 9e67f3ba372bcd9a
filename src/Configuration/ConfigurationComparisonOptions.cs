/*
 * Holds the options for a configuration comparison: the entity types to include, an optional
 * entity key comparer, whether unchanged entities are included, and a progress reporter. Progress
 * starts as Progress.None and its setter rejects null, so it is never null.
 */
using System;
using System.Collections.Generic;
using FendaVia.Em2s.Collections;

namespace FendaVia.Em2s.Configuration
{
    public sealed class ConfigurationComparisonOptions
    {
        private readonly NonNullItemCollection<Type> entityTypes;

        private IProgress progress;

        public ConfigurationComparisonOptions()
        {
            entityTypes = new NonNullItemCollection<Type>();
            progress = FendaVia.Em2s.Progress.None;
        }

        public NonNullItemCollection<Type> EntityTypes
        {
            get
            {
                return entityTypes;
            }
        }

        /// <summary>
        /// Null unless a caller sets it; no default comparer is assigned here.
        /// </summary>
        public IEqualityComparer<EntityBase> EntityKeyComparer
        {
            get;
            set;
        }

        public bool IncludeUnchangedEntities
        {
            get;
            set;
        }

        public IProgress Progress
        {
            get
            {
                return progress;
            }
            set
            {
                ValidationHelper.IsNotNull(value, "value");

                progress = value;
            }
        }
    }
}

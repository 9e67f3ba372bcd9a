/*
 * A test entity with one persisted property for each stored kind: text, decimal, date, GUID,
 * bytes, geometry, entity reference, string collection and an inner object.
 */
using System.Collections.ObjectModel;
using FendaVia.Em2s.Configuration;
using NetTopologySuite.Geometries;

namespace FendaVia.Em2s.Tests.Data
{
    /// <summary>
    /// An entity with a persisted property of each kind the SQL repository stores.
    /// </summary>
    public class DataTestThing : EntityBase
    {
        [ConfigurationPersistable]
        public string Text { get; set; }

        [ConfigurationPersistable]
        public decimal Number { get; set; }

        [ConfigurationPersistable]
        public DateTime When { get; set; }

        [ConfigurationPersistable]
        public Guid Key { get; set; }

        [ConfigurationPersistable]
        public byte[] Data { get; set; }

        [ConfigurationPersistable]
        public Geometry Shape { get; set; }

        /// <summary>
        /// Created non-null so callers can set Id directly.
        /// </summary>
        [ConfigurationPersistable]
        public EntityReference<DataTestThing> Other { get; set; } = new EntityReference<DataTestThing>();

        /// <summary>
        /// Initialised so collection initializers add to it.
        /// </summary>
        [ConfigurationPersistable]
        public Collection<string> Tags { get; set; } = new Collection<string>();

        [ConfigurationPersistable]
        public DataTestPart Part { get; set; }
    }
}

/*
 * An entity for the core tests that carries one member of each kind the entity model handles: a
 * ranged value with a resource display name, an enum, a geometry, an array, a required reference
 * to a site, and a code that the unique constraint turns into the key. Its own validation adds to
 * the base checks.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.DataAnnotations;
using FendaVia.Em2s.TimeSeries;
using NetTopologySuite.Geometries;

namespace FendaVia.Em2s.Tests.Core
{
    /// <summary>
    /// An entity with a value, an enum, a geometry, an array, a required reference and a unique code.
    /// </summary>
    [DataContract(Namespace = Em2sConstants.Em2sXmlNamespace)]
#pragma warning disable CS0618 // the unique constraints are obsolete, yet GetKey reads them
    [UniqueConstraint("Code", "Code")]
#pragma warning restore CS0618
    public class CoreTestPump : EntityBase
    {
        /// <summary>
        /// Two pumps with the same Code give equal keys whatever their other values.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        public string Code { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [Range(0d, 100d)]
        [LocalizableDisplayName(typeof(EntitiesResources), "OwnerTagValue")]
        public double Flow { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        public AggregateType Aggregate { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        public Geometry Shape { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        public double[] Levels { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [EntityReferenceRequired]
        public EntityReference<CoreTestSite> Site { get; set; } = new EntityReference<CoreTestSite>();

        /// <summary>
        /// Warns when the pump has no levels.
        /// </summary>
        protected override void OnValidate(IObjectValidationContext context)
        {
            base.OnValidate(context);
            // Only a null array is flagged, and as a warning rather than an error; an empty array
            // passes this check.
            if (this.Levels == null)
            {
                context.AddPropertyNullWarning(() => this.Levels);
            }
        }
    }
}

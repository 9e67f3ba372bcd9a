/*
 * Checks core rules of the entity model through their messages: member paths resolved at run time,
 * inner-object and entity validation errors, resource classes that must find every text, unique
 * constraints added and removed at run time, attached tags and attached properties, and model
 * metadata lookups. Each test builds its own entities or model. Most assert the exact exception
 * text, so changing a message fails the test.
 */
using System.Reflection;
using System.Resources;
using FendaVia.Em2s.Entities.Extensibility;
using FendaVia.Em2s.Metadata;
using Xunit;

namespace FendaVia.Em2s.Tests.Core
{
    /// <summary>
    /// The rules and error paths the entity-model jobs rest on: paths, validation messages, unique keys, tags, lookups.
    /// </summary>
    public class CoreRulesTests
    {
        [Fact]
        public void PathsResolveUnknownMembersAndIndexersAtRunTimeAndNameTheOnesMissing()
        {
            var site = new CoreTestSite { Name = "site", Tags = { "x" } };
            var pump = new CoreTestPump { Name = "pump", Levels = [1], Parent = site };

            // Parent is typed EntityBase: Tags is found on the site at run time, then indexed.
            Assert.Equal("x", MemberPath.FromString("Parent.Tags[0]", typeof(CoreTestPump)).GetValue(pump));
            // An unknown member fails with a message naming the member and the type searched.
            Assert.Equal("The property Nope does not exist in the specified object type FendaVia.Em2s.Tests.Core.CoreTestPump.",
                         Assert.Throws<InvalidMemberPathException>(() => MemberPath.FromString("Nope", typeof(CoreTestPump)).GetValue(pump)).Message);
            // Levels holds an array of doubles, and the path's indexer is not resolved on it; the
            // message names the array type.
            Assert.Equal("The indexer Levels[0] does not exist in the specified object type System.Double[].",
                         Assert.Throws<InvalidMemberPathException>(() => MemberPath.FromString("Levels[0]", typeof(CoreTestPump)).GetValue(pump)).Message);

            // The site's Pumps collection is empty, so index 3 lies beyond it and reading the
            // value fails.
            var beyond = new EntityReferenceProperty("Pumps[3]", typeof(CoreTestSite).GetProperty("Pumps"), new EntityReference<CoreTestPump> { Id = pump.Id });
            Assert.Equal("Index 3 out of bound of Pumps", Assert.Throws<InvalidOperationException>(() => ObjectHelper.GetPropertyValue(beyond, site)).Message);
        }

        [Fact]
        public void AnInnerObjectsErrorsComeUnderItsPropertyAndEntityChecksUseTheirTexts()
        {
            // DecimalPlaces of 30 is outside the allowed range of 0 to 24, and one value name is
            // added.
            var quantity = new Quantity { Name = "q", DisplayConfiguration = new QuantityDisplayConfiguration { DecimalPlaces = 30 } };
            quantity.ValueNames.Add(new ValueName(1, "on"));

            ObjectValidationResults results = quantity.Validate(new CoreTestApplication(typeof(Quantity)));

            // The inner object's errors are grouped under a single error for its property, shown
            // with its display name; the entity-level value-name check comes second.
            var inner = Assert.IsType<InnerObjectValidationError>(results.Errors[0]);
            Assert.Equal(("The DisplayConfiguration contains errors.", "Display Configuration"), (inner.Message, inner.DisplayName));
            Assert.Equal("The field DecimalPlaces must be between 0 and 24.", Assert.Single(inner.Errors).Message);
            Assert.Equal("The number of value names doesn't match the number of QuantityValueNames.", results.Errors[1].Message);
            Assert.Equal(2, results.Errors.Count);
        }

        [Fact]
        public void EveryResourceClassFindsEveryTextItNames()
        {
            // Reflection over the model assembly: each type named with a Resources suffix that has
            // a static ResourceManager property has its static string properties read. A null
            // value means the text was not found, and it is listed as Type.Property.
            var missing = from type in typeof(EntityBase).Assembly.GetTypes()
                          where type.Name.EndsWith("Resources") && type.GetProperty("ResourceManager", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic) != null
                          from property in type.GetProperties(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                          where property.PropertyType == typeof(string) && property.GetValue(null) == null
                          select type.Name + "." + property.Name;

            Assert.Empty(missing);
        }

        [Fact]
        public void UniqueConstraintsAddedAtRunTimeMakeTheKeyUntilRemovedAndBadOnesAreRefused()
        {
#pragma warning disable CS0618 // the unique constraints are obsolete, yet GetKey reads them
            // Add returns a handle for the run-time constraint; while the constraint exists, two
            // different sites with the same name have equal keys.
            UniqueConstraint byName = UniqueConstraintAttribute.Add<CoreTestSite>("ByName", ["Name"]);
            Assert.Equal(new CoreTestSite { Name = "a" }.GetKey(), new CoreTestSite { Name = "a" }.GetKey());
            UniqueConstraintAttribute.Remove(byName);
            // After Remove, the key falls back to the entity id.
            Assert.IsType<IdEntityKey>(new CoreTestSite { Name = "a" }.GetKey());

            Assert.Equal("Unique constraint has already been removed.", Assert.Throws<InvalidOperationException>(() => UniqueConstraintAttribute.Remove(byName)).Message);
            // Pumps already have a constraint called Code, and a constraint on a missing property
            // is refused.
            Assert.Equal("Unique constraint already defined.",
                         Assert.Throws<InvalidUniqueConstraintException>(() => UniqueConstraintAttribute.Add<CoreTestPump>("Code", ["Name"])).Message);
            Assert.Equal("The unique constraint property doesn't exist.",
                         Assert.Throws<InvalidUniqueConstraintException>(() => UniqueConstraintAttribute.Add<CoreTestPump>("Other", ["Nope"])).Message);
#pragma warning restore CS0618
        }

        [Fact]
        public void AttachedTagsAreUniquePerTypeWhateverTheirCaseAndAMissingAttachedPropertyIsNamed()
        {
            var configuration = new FendaVia.Em2s.Configuration.ConfigurationApplicationConfiguration();
            configuration.RegisterAttachedEntity<Quantity>(typeof(CoreTestPump), AttachedEntityTag.Create("flow", LocalizableString.FromString("Flow")));
            // The same tag may be used for a different attached kind on the same type, but
            // repeating it for Quantity, even in capitals, is refused.
            configuration.RegisterAttachedScalarTimeSeries(typeof(CoreTestPump), AttachedEntityTag.Create("flow", LocalizableString.FromString("Flow")));
            Assert.Throws<InvalidOperationException>(() => configuration.RegisterAttachedEntity<Quantity>(typeof(CoreTestPump), AttachedEntityTag.Create("FLOW", LocalizableString.FromString("Flow"))));

            var pump = new CoreTestPump { Name = "pump" };
            // With nothing attached, TryGetAttachedProperty returns false, while AttachedProperty
            // throws with the type, the entity's name and its id.
            Assert.False(pump.TryGetAttachedProperty(out CoreTestPumpNote _));
            Assert.Equal($"No attached property of type {typeof(CoreTestPumpNote)} was found on entity pump ({pump.Id})",
                         Assert.Throws<AttachedPropertyNotFound<CoreTestPumpNote>>(() => pump.AttachedProperty<CoreTestPumpNote>()).Message);
        }

        [Fact]
        public void ModelLookupsNameTheTypeOrMemberNotFound()
        {
            // The model knows only the site type, so lookups of Unit, or of an unknown member,
            // fail.
            var model = new ModelMetadata([typeof(CoreTestSite)], false);

            Assert.Equal("Type metadata 'FendaVia.Em2s.Unit' not found", Assert.Throws<InvalidOperationException>(() => model.GetDisplayName(typeof(Unit))).Message);
            Assert.Equal("Member metadata 'Nope' not found for type 'FendaVia.Em2s.Tests.Core.CoreTestSite'",
                         Assert.Throws<InvalidOperationException>(() => model.GetDisplayName(typeof(CoreTestSite), "Nope")).Message);
        }
    }
}

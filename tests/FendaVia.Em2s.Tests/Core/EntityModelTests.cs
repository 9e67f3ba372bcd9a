/*
 * Exercises the entity model on the core test entities: cloning with cycles, comparison and its
 * serialized changes, member paths, validation and keys, metadata, units, and entities extended by
 * registration. The last test writes to the test database through an open version, so the class
 * sits in the collection whose tests never run in parallel.
 */
using System.Globalization;
using System.Runtime.Serialization;
using System.Text;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Extensions;
using FendaVia.Em2s.Geography;
using FendaVia.Em2s.Metadata;
using FendaVia.Em2s.Tests.Configuration;
using FendaVia.Em2s.TimeSeries;
using NetTopologySuite.Geometries;
using Xunit;

namespace FendaVia.Em2s.Tests.Core
{
    /// <summary>
    /// The entity-model jobs: clone, compare, member paths, validation, metadata, geometry text, units, attached types.
    /// </summary>
    [Collection(ConfigurationVersionsCollection.Name)]
    public class EntityModelTests
    {
        [Fact]
        public void ClonesFollowCyclesAndUseTheClonerRegisteredForABaseType()
        {
            // The cloner is registered for Geometry yet applies to the Point below; Copy makes a
            // new geometry that keeps the same factory, as the assertions on Shape check.
            EntityCloner.RegisterCloner<Geometry>(geometry => geometry.Copy());
            var site = new CoreTestSite { Name = "site" };
            var pump = new CoreTestPump { Name = "pump", Shape = new Point(1, 2), Parent = site };
            // The pump's Parent points back at the site, so the graph has a cycle that the clone
            // must close on the cloned site rather than on the original.
            site.Pumps.Collection.Add(pump);

            CoreTestSite clone = site.DeepCloneByPreservingReferences();

            CoreTestPump pumpClone = Assert.Single(clone.Pumps.Collection);
            Assert.NotSame(pump, pumpClone);
            Assert.Same(clone, pumpClone.Parent);
            Assert.NotSame(pump.Shape, pumpClone.Shape);
            Assert.Same(pump.Shape.Factory, pumpClone.Shape.Factory);
            Assert.True(pump.Shape.EqualsExact(pumpClone.Shape));

            // Two equal but distinct shapes in a two-dimensional array keep a clone each.
            var shapes = new Geometry[,] { { new Point(1, 2), new Point(1, 2) } };
            // The two points are equal but distinct objects; reference preservation goes by
            // identity, so each one gets its own clone.
            Geometry[,] shapesClone = shapes.DeepCloneByPreservingReferences();
            Assert.NotSame(shapesClone[0, 0], shapesClone[0, 1]);
        }

        [Fact]
        public void ComparingTwoEntitiesListsTheChangedPropertiesWithTheirTexts()
        {
            TextGeometryServiceProvider.Instance = new TextGeometryServices();
            var site = new CoreTestSite { Name = "site" };
            var before = new CoreTestPump { Name = "pump", Flow = 1, Levels = [1, 2], Shape = new Point(1, 2) };
            CoreTestPump after = before.DeepCloneByPreservingReferences();
            after.Name = "pump 2";
            // 1 + 1e-15 is a different double from 1 but lies within the comparer's tolerance, so
            // Flow is absent from the expected changes.
            after.Flow = 1 + 1e-15;
            after.Aggregate = AggregateType.Sum;
            after.Levels = [1, 3, 4];
            after.Site.Instance = site;

            // The flow moved within the comparer's tolerance; the longer list shows its extra item.
            var changes = before.GetEntityPropertiesChanges(after).Select(c => c.ToString().ReplaceLineEndings("|"));

            // Levels [1, 2] against [1, 3, 4] gives a whole-array entry listing each index, where
            // [2] has no old value, plus an entry only for index 1, the one element present in
            // both that changed; Shape, cloned unchanged, has no entry.
            Assert.Equal(["Aggregate: Minimum => Sum", "Levels:|[0] 1 => 1|[1] 2 => 3|[2] => 4|", "Levels[1]: 2 => 3",
                          "Name: \"pump\" => \"pump 2\"", $"Site: null => {site.Id}"], changes);
        }

        [Fact]
        public void AGeometryChangeTravelsAsWellKnownTextAndComesBackAsAGeometry()
        {
            TextGeometryServiceProvider.Instance = new TextGeometryServices();
            var before = new CoreTestPump { Name = "pump", Shape = new Point(1, 2) };
            CoreTestPump after = before.DeepCloneByPreservingReferences();
            after.Shape = new LineString([new Coordinate(1, 2), new Coordinate(3, 4)]);
            EntityPropertyChange change = before.GetEntityPropertiesChanges(after).Single();

            var serializer = new DataContractSerializer(typeof(EntityPropertyChange));
            using var stream = new MemoryStream();
            serializer.WriteObject(stream, change);
            Assert.Contains("LINESTRING (1 2, 3 4)", Encoding.UTF8.GetString(stream.ToArray()));
            stream.Position = 0;
            var read = (EntityPropertyChange)serializer.ReadObject(stream);

            Assert.Equal("Shape", read.MemberPath.ToString());
            Assert.True(((Geometry)read.OldValue).EqualsExact(before.Shape));
            Assert.True(((Geometry)read.NewValue).EqualsExact(after.Shape));
        }

        [Fact]
        public void MemberPathsReadAndWriteThroughIndexesAndReferencesAndValuesApplyFromAChangedCopy()
        {
            var site = new CoreTestSite { Name = "site" };
            var pumps = new[] { new CoreTestPump { Name = "a" }, new CoreTestPump { Name = "b" }, new CoreTestPump { Name = "c", Levels = [5, 6] } };
            pumps.ForEach(site.Pumps.Collection.Add);

            site.Tags.AddRange(["x", "y"]);
            MemberPath.FromString("Tags[1]", typeof(CoreTestSite)).SetValue(site, "z");
            Assert.Equal("z", MemberPath.FromString("Tags[1]", typeof(CoreTestSite)).GetValue(site));
            var second = MemberPath.FromString("Pumps[1]", typeof(CoreTestSite));
            Assert.Same(pumps[1], second.GetValue(site));
            // Setting an indexed path replaces the element in the collection in place; the
            // assignment inside the call keeps the local array pointing at the new pump.
            second.SetValue(site, pumps[1] = new CoreTestPump { Name = "b2" });
            Assert.Same(pumps[1], site.Pumps.Collection[1]);
            // The new pump gets its Parent by hand so that "Parent.Name" can read through it to
            // the site's name.
            pumps[1].Parent = site;
            Assert.Equal("site", MemberPath.FromString("Parent.Name", typeof(CoreTestPump)).GetValue(pumps[1]));
            // A path to a reference, set with a Guid, sets the reference's Id, as the tuple
            // assertion below checks.
            MemberPath.FromString("Site", typeof(CoreTestPump)).SetValue(pumps[0], site.Id);
            MemberPath.FromString("Name", typeof(CoreTestPump)).SetValue(pumps[0], "a2");
            Assert.Equal((site.Id, "a2"), (pumps[0].Site.Id, pumps[0].Name));

            // Each pump in the collection is a separate indexed reference path; only the site's
            // own members are walked, so the Site reference just set on the first pump is not
            // listed.
            EntityReferenceProperty[] references = site.GetEntityReferences(ConfigurationPersistableObjectVisitorContext.Instance);
            Assert.Equal(["Pumps[0]", "Pumps[1]", "Pumps[2]"], references.Select(r => r.Path));
            Assert.Same(site.Pumps.ElementAt(2), ObjectHelper.GetPropertyValue(references[2], site));
            // With ignoreFinalIndex the path stops before its last index and yields the collection
            // itself instead of the third pump.
            Assert.Same(site.Pumps, ObjectHelper.GetPropertyValue(references[2], site, ignoreFinalIndex: true));

            // The changed copy holds the new values; ApplyValues copies the values the visitor
            // context selects, including the reference Id, back onto the original pump.
            CoreTestPump changed = pumps[2].DeepCloneByPreservingReferences();
            changed.Levels = [7];
            changed.Site.Id = site.Id;
            ObjectHelper.ApplyValues(pumps[2], changed, ConfigurationPersistableObjectVisitorContext.Instance);
            Assert.Equal([7d], pumps[2].Levels);
            Assert.Equal(site.Id, pumps[2].Site.Id);
        }

        [Fact]
        public void ValidatingAnEntityGathersItsAnnotationsRequiredReferenceAndOwnChecksAndItsUniqueCodeMakesItsKey()
        {
            // Flow 150 breaks the 0 to 100 range, and the pump also lacks a Name, a Site and
            // Levels.
            var pump = new CoreTestPump { Code = "P1", Flow = 150 };

            ObjectValidationResults results = pump.Validate(new CoreTestApplication(typeof(CoreTestPump)));

            Assert.True(results.HasErrors && results.HasWarnings);
            // The pump's own Levels warning comes last because OnValidate calls the base checks
            // before adding it; the range message names the display name Value, while the property
            // names below still say Flow.
            Assert.Equal(["Error. : The field Value must be between 0 and 100.", "Error. : EntityReferenceRequiredAttribute",
                          "Error. : The Name field is required.", "Warning. : The Levels field is required."],
                         results.Errors.Select(e => e.ToString()));
            Assert.Equal(["Flow", "Site", "Name", "Levels"], results.Errors.Cast<PropertyObjectValidationError>().Select(e => e.PropertyName));

            // Keys come from the Code in the unique constraint: Flow 150 against the default 0
            // still gives equal keys for P1, and P2 gives a different one.
            Assert.Equal(pump.GetKey(), new CoreTestPump { Code = "P1" }.GetKey());
            Assert.NotEqual(pump.GetKey(), new CoreTestPump { Code = "P2" }.GetKey());
        }

        [Fact]
        public void AModelListsItsTypesWithTheirBasesPropertiesDisplayNamesAndClientMetadata()
        {
            var model = new ModelMetadata([typeof(CoreTestSite), typeof(CoreTestPump)], false);

            var pump = (TypeMetadata)model.GetTypeMetadata(typeof(CoreTestPump));
            // A type is also found by its data contract namespace and name; here the namespace is
            // given in upper case and still resolves.
            Assert.Same(pump, model.GetTypeMetadata(Em2sConstants.Em2sXmlNamespace.ToUpperInvariant() + "/CoreTestPump"));
            Assert.Equal((false, true), (pump.IsAutomaticRegistration, pump.BaseType.IsAutomaticRegistration));
            // Flow takes its display name from the resource, while the others are split at their
            // capitals, as ParentReference becomes Parent Reference.
            Assert.Equal(["Flow=Value", "ParentReference=Parent Reference", "VersionId=Version Id"],
                         pump.Properties.Where(p => p.Name is "Flow" or "ParentReference" or "VersionId").Select(p => p.Name + "=" + p.DisplayName));
            Assert.Equal("Value", model.GetDisplayName(typeof(CoreTestPump), "Flow").Value);
            Assert.Equal("Value", model.GetDisplayName<CoreTestPump>(p => p.Flow).Value);
            Assert.Equal([typeof(EntityBase), typeof(CoreTestPump), typeof(CoreTestSite)], model.GetTypesAndTheirChildren([typeof(EntityBase)]));

            ClientTypeMetadataBase client = model.GetClientTypesMetadata().Single(c => c.DataContractName == "CoreTestPump");
            Assert.Equal(["Aggregate", "Code", "Description", "AttachedProperties", "Flow", "Id", "Levels", "Mnemonic", "Name", "Parent", "Shape", "Site", "VersionId"],
                         client.Members.Select(m => m.DataMemberName));
        }

        [Fact]
        public void UnitsOfOneDimensionConvertAndQuantitiesShowSamplesInTheirDisplayUnit()
        {
            CultureInfo.CurrentUICulture = CultureInfo.InvariantCulture;
            var temperature = new Dimension("Temperature");
            Unit celsius = Unit.CreateDefaultUnit(temperature, "Celsius", "", "°C");
            // Fahrenheit is defined by factor 1.8 and offset 32 against the default Celsius unit,
            // so 100 becomes 100 × 1.8 + 32 = 212 and 212 comes back as 100.
            var fahrenheit = new Unit(temperature, "Fahrenheit", "", "°F", 1.8, 32);
            var metre = Unit.CreateDefaultUnit(new Dimension("Length"), "Metre", "", "m");

            Assert.Equal(212, celsius.ConvertTo(100, fahrenheit), 9);
            Assert.Equal(100, celsius.ConvertFrom(212, fahrenheit), 9);
            Assert.Equal("Dimension of Unit is not same as Quantity", Assert.Throws<ArgumentException>(() => metre.ConvertTo(1, celsius)).Message);

            // The quantity stores Celsius and shows Fahrenheit with one decimal: 1000 becomes 1000
            // × 1.8 + 32 = 1832, written with a group separator as 1,832.0 and with the symbol
            // appended.
            var quantity = new Quantity { Unit = celsius, DisplayConfiguration = new QuantityDisplayConfiguration { DisplayUnit = fahrenheit, DecimalPlaces = 1 } };
            var time = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            FormattedDataSample<double> shown = quantity.ConvertAndFormatToDisplayUnit(new DataSample<double>(time, 1000));
            Assert.Equal((1832d, "1,832.0", "1,832.0 °F", time), (shown.Value, shown.FormattedValue, shown.FormattedValueWithSymbol, shown.Time));
            // Converting back from the display unit reverses it: (1832 − 32) / 1.8 = 1000.
            Assert.Equal(1000, quantity.ConvertFromDisplayUnit(new DataSample<double>(time, 1832)).Value, 9);
            Assert.Equal("1,000.0 °F", quantity.FormatToDisplayUnit(new DataSample<double>(time, 1000)).FormattedValueWithSymbol);
        }

        [Fact]
        public void RegisteredAttachedPropertiesEntitiesAndTimeSeriesExtendAnEntityOnce()
        {
            // The callback adds three registrations to the pump type: an attached property, an
            // attached Quantity tagged flow whose initializer sets its symbol, and an attached
            // scalar time series tagged level.
            using var application = ConfigurationTestApplication.Start(configuration =>
            {
                configuration.RegisterAttachedProperty(typeof(CoreTestPump), typeof(CoreTestPumpNote));
                configuration.RegisterAttachedEntity<Quantity>(typeof(CoreTestPump), AttachedEntityTag.Create("flow", LocalizableString.FromString("Flow quantity")),
                                                               context => context.Entity.Symbol = "m3/h");
                configuration.RegisterAttachedScalarTimeSeries(typeof(CoreTestPump), AttachedEntityTag.Create("level", LocalizableString.FromString("Level")));
            });
            // CreateVersion first deletes a version an earlier test left open; this test's version
            // is deleted at the end for the same reason.
            var version = ConfigurationTestApplication.CreateVersion(application);
            var pump = new CoreTestPump { Id = Guid.NewGuid(), Name = "pump" };
            using (var repository = application.RepositoriesFactory.CreateConfigurationRepository(version))
            {
                repository.Add(pump);
                pump.AttachedProperty<CoreTestPumpNote>().Text = "kept";
                repository.SaveChanges();
            }

            // Updating the entity read back extends it again: what is attached already is kept, nothing is added.
            using (var repository = application.RepositoriesFactory.CreateConfigurationRepository(version))
            {
                // The Single assertions below would fail if this update attached a second note,
                // quantity or time series.
                repository.Update(repository.Get<CoreTestPump>(pump.Id));
                repository.SaveChanges();
            }

            using (var repository = application.RepositoriesFactory.CreateConfigurationRepository(version))
            {
                // References resolve to the entities read in the same repository.
                var read = repository.Get<CoreTestPump>(pump.Id);
                Assert.Same(read, read.AttachedProperty<CoreTestPumpNote>().Entity);
                Assert.Equal("kept", Assert.Single(read.AttachedProperties.Cast<CoreTestPumpNote>()).Text);
                var flow = Assert.Single(repository.FindAll<AttachedEntityMapping<Quantity>>(), m => m.OwnerEntity == read);
                var level = Assert.Single(repository.FindAll<AttachedScalarTimeSeriesMapping>(), m => m.OwnerEntity == read);
                // The attached entity is named after the tag's display text, its Parent is the
                // pump, and its symbol is the one the initializer set.
                Assert.Equal(("flow", "Flow quantity", read, "m3/h"), (flow.Tag, repository.Get<Quantity>(flow.AttachedEntityId.Value).Name, flow.Entity.Parent, flow.Entity.Symbol));
                Assert.Equal(("level", "Level", read), (level.Tag, repository.Get<ScalarTimeSeries>(level.AttachedEntityId.Value).Name, level.TimeSeries.Parent));
            }

            application.VersionManager.DeleteCurrent();
        }
    }
}

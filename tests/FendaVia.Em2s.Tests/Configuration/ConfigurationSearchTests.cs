/*
 * Checks the ways ObjectCriteria finds entities in a version: by id, by type, by property value
 * with equality or contains, by parent, by reference and by null values. It also checks that the
 * include flags describe a referenced entity's name, owner path and parent name.
 */
using FendaVia.Em2s.Configuration;
using Xunit;

namespace FendaVia.Em2s.Tests.Configuration
{
    [Collection(ConfigurationVersionsCollection.Name)]
    public class ConfigurationSearchTests
    {
        [Fact]
        public void EntitiesAreFoundByIdTypeValueParentAndReferenceWithTheirReferencesDescribed()
        {
            using var application = ConfigurationTestApplication.Start();
            var version = ConfigurationTestApplication.CreateVersion(application);
            // Random text, so text matches can only be this test's entities.
            string text = Guid.NewGuid().ToString("N");
            var parent = new ConfigurationTestThing { Id = Guid.NewGuid(), Name = "parent" };
            var child = new ConfigurationTestThing { Id = Guid.NewGuid(), Name = "child", Parent = parent, Text = "alpha " + text };
            var other = new ConfigurationTestThing { Id = Guid.NewGuid(), Name = "other", Text = text };
            other.Other.Id = child.Id;

            using var repository = application.RepositoriesFactory.CreateConfigurationRepository(version);
            repository.Add(new[] { parent, child, other });
            repository.SaveChanges();

            Guid[] Find(ObjectCriteria criteria) => repository.Get(criteria).Select(entity => entity.Id).Order().ToArray();
            Guid[] Ids(params ConfigurationTestThing[] things) => things.Select(thing => thing.Id).Order().ToArray();

            Assert.Equal(Ids(child), Find(new ObjectCriteria { ObjectIds = { child.Id } }));
            // Subset is used because the version may also hold things that other tests left.
            Assert.Subset(Find(new ObjectCriteria { Types = { typeof(ConfigurationTestThing) } }).ToHashSet(), Ids(parent, child, other).ToHashSet());
            // Equality matches only other, because child's text has "alpha " in front.
            Assert.Equal(Ids(other), Find(new ObjectCriteria { Types = { typeof(ConfigurationTestThing) }, Properties = { new ObjectPropertyCriteria("Text", text) } }));
            // Contains with the text upper-cased still finds both, so this match ignores case.
            Assert.Equal(Ids(child, other), Find(new ObjectCriteria { Types = { typeof(ConfigurationTestThing) }, Properties = { new ObjectPropertyCriteria("Text", ObjectPropertyOperatorCriteria.Contains, text.ToUpperInvariant()) } }));
#pragma warning disable CS0618
            Assert.Equal(Ids(child), Find(new ObjectCriteria { ParentCriteria = new ObjectParentCriteria { ParentId = parent.Id } }));
#pragma warning restore CS0618
            // ReferenceId finds the entities that reference child, which here is other, through
            // Other.
            Assert.Equal(Ids(other), Find(new ObjectCriteria { ReferenceId = child.Id }));
            // Null criteria look at each object's own values only.
            var withoutValues = Find(new ObjectCriteria { Types = { typeof(ConfigurationTestThing) }, Properties = { new ObjectPropertyCriteria("Text", null), new ObjectPropertyCriteria("Other", null) } });
            // parent has no text and an empty reference, so it matches; other has both, so it does
            // not.
            Assert.Contains(parent.Id, withoutValues);
            Assert.DoesNotContain(other.Id, withoutValues);

            // Read afresh: the repository gives back the instances it tracks.
            using var reader = application.RepositoriesFactory.CreateConfigurationRepository(version);
            // The include flags fill the reference on other with the referenced entity's name,
            // parent name and owner path.
            var described = (ConfigurationTestThing)reader.Get(new ObjectCriteria
            {
                ObjectIds = { other.Id },
                IncludeEntityReferencesName = true,
                IncludeEntityReferencesOwnerPath = true,
                IncludeEntityReferencesParentName = true,
            }).Single();
            Assert.Equal(("child", "parent"), (described.Other.Name, described.Other.ParentName));
            // The owner path given for the reference is the single name "child".
            Assert.Equal(new[] { "child" }, described.Other.OwnerPath.AsEnumerable());

            application.VersionManager.DeleteCurrent();
        }
    }
}

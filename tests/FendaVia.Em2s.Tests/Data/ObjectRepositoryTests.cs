/*
 * Saves, reads, updates, deletes and finds test entities through the object repository on the test
 * database. It uses fixed version ids 1 and 2, where version 2 names 1 as its previous version.
 * Objects written in version 1 are read through version 2, and changes made in version 2 leave
 * version 1 untouched. Searches by type, property value and parent run against either version.
 */
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Data;
using FendaVia.Em2s.Data.Sql;
using Microsoft.Data.SqlClient;
using NetTopologySuite.Geometries;
using Xunit;

namespace FendaVia.Em2s.Tests.Data
{
    /// <summary>
    /// The data layer on the PostgreSQL that stubs/postgres/start runs.
    /// </summary>
    public class ObjectRepositoryTests
    {
        [Fact]
        public void EntitiesAreSavedReadInALaterVersionUpdatedDeletedAndFound()
        {
            var factory = new SqlObjectRepositoryProviderFactory(SqlClientFactory.Instance, TestDatabase.ConnectionString);
            // Each call builds a fresh repository for a version and its previous version; the
            // configuration context links them so a later version sees earlier rows it has not
            // changed.
            ObjectRepository Repository(int versionId, int? previousVersionId) =>
                new ObjectRepository(factory, ObjectRepositoryContext.CreateConfigurationContext(versionId, previousVersionId, ConfigurationPersistableObjectVisitorContext.Instance));
            // SingleOrDefault gives null when the id is absent or deleted in that version.
            DataTestThing Get(ObjectRepository repository, Guid id) =>
                (DataTestThing)repository.Find(new ObjectCriteria { ObjectIds = { id } }).SingleOrDefault();

            // A unique text lets the value search match only this run's child.
            string text = "text " + Guid.NewGuid();
            var when = new DateTime(2024, 3, 4, 5, 6, 7, DateTimeKind.Utc);
            var parent = new DataTestThing { Name = "parent", Text = "parent of " + text, When = when };
            var child = new DataTestThing
            {
                Name = "child",
                Parent = parent,
                Text = text,
                Number = 12.5m,
                When = when,
                Key = Guid.NewGuid(),
                Data = [1, 2, 3],
                Shape = new GeometryFactory().CreatePoint(new Coordinate(1.5, 2.5)),
                Tags = { "a", "b" },
                Part = new DataTestPart { Label = "part" },
            };
            // The reference stores only the parent's id.
            child.Other.Id = parent.Id;

            // Version 1: both are added.
            var version1 = Repository(1, null);
            version1.Add(parent);
            version1.Add(child);
            Assert.True(version1.SaveChanges(new ObjectRepositorySaveChangesOptions()).HasChanges);

            // Version 2 reads them back equal.
            var read = Get(Repository(2, 1), child.Id);
            Assert.Equal(("child", text, 12.5m, when, child.Key), (read.Name, read.Text, read.Number, read.When, read.Key));
            Assert.Equal(child.Data, read.Data);
            Assert.True(child.Shape.EqualsExact(read.Shape));
            Assert.Equal(parent.Id, read.Other.Id);
            Assert.Equal(["a", "b"], read.Tags);
            Assert.Equal("part", read.Part.Label);

            // Version 2 updates one property of the child and deletes the parent.
            var version2 = Repository(2, 1);
            var child2 = Get(version2, child.Id);
            child2.Text = text + " changed";
            version2.Update(child2);
            version2.Delete(Get(version2, parent.Id));
            Assert.True(version2.SaveChanges(new ObjectRepositorySaveChangesOptions()).HasChanges);

            // Version 2 shows the new text and no parent, while version 1 still has the original
            // text and the parent.
            Assert.Equal(text + " changed", Get(Repository(2, 1), child.Id).Text);
            Assert.Null(Get(Repository(2, 1), parent.Id));
            Assert.Equal(text, Get(Repository(1, null), child.Id).Text);
            Assert.NotNull(Get(Repository(1, null), parent.Id));

            // Finding by type, by property value and by parent.
            var byType = new ObjectCriteria { Types = { typeof(DataTestThing) } };
            Assert.Contains(Repository(2, 1).Find(byType), o => o.Id == child.Id);
            // The parent is deleted in version 2, so a type search there no longer returns it.
            Assert.DoesNotContain(Repository(2, 1).Find(byType), o => o.Id == parent.Id);

            var byValue = new ObjectCriteria { Types = { typeof(DataTestThing) }, Properties = { new ObjectPropertyCriteria("Text", text) } };
            // The parent's text is the same text with a prefix, so an exact match finds only the
            // child.
            Assert.Equal([child.Id], Repository(1, null).Find(byValue).Select(o => o.Id));

            var byParent = new ObjectCriteria { ParentCriteria = new ObjectParentCriteria { ParentId = parent.Id } };
            // The child was saved with the parent as its Parent.
            Assert.Equal([child.Id], Repository(1, null).Find(byParent).Select(o => o.Id));
        }
    }
}

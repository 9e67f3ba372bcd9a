/*
 * Checks validation of the current version: version-level errors, per-object results and a
 * time-series cycle. The first pass finds a missing singleton and an unnamed entity. Once both are
 * put right, the second pass reports the cycle on one of the two series.
 */
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using Xunit;

namespace FendaVia.Em2s.Tests.Configuration
{
    [Collection(ConfigurationVersionsCollection.Name)]
    public class ConfigurationValidationTests
    {
        [Fact]
        public void AVersionIsValidatedBySingletonEntitiesThenEachEntityThenTimeSeriesCycles()
        {
            using var application = ConfigurationTestApplication.Start(configuration => configuration.RegisterSingletonEntity<ConfigurationTestSingleton>());
            var version = ConfigurationTestApplication.CreateVersion(application);
            var unnamed = new ConfigurationTestThing { Id = Guid.NewGuid() };
            // first and second each aggregate the other, which makes a cycle.
            var first = new ScalarTimeSeries { Id = Guid.NewGuid(), Name = "first", ComputeMethod = new ScalarAggregation() };
            var second = new ScalarTimeSeries { Id = Guid.NewGuid(), Name = "second", ComputeMethod = new ScalarAggregation() };
            ((ScalarAggregation)first.ComputeMethod).Input.Add(second);
            ((ScalarAggregation)second.ComputeMethod).Input.Add(first);
            using (var repository = application.RepositoriesFactory.CreateConfigurationRepository(version))
            {
                repository.Add(new EntityBase[] { unnamed, first, second });
                repository.SaveChanges();
            }

            // The singleton is missing and the unnamed entity is invalid; cycles are looked for only among valid entities.
            var results = application.VersionManager.ValidateCurrent(new ConfigurationVersionValidationOptions());
            // Only one error is at version level; the unnamed entity is reported among the object
            // results instead.
            Assert.Single(results.Errors);
            Assert.Equal(unnamed.Id, Assert.Single(results.ObjectsResults, result => result.HasErrors).ObjectId);

            using (var repository = application.RepositoriesFactory.CreateConfigurationRepository(version))
            {
                repository.Delete(unnamed.Id);
                repository.Add(new ConfigurationTestSingleton { Id = Guid.NewGuid(), Name = "single" });
                repository.SaveChanges();
            }

            results = application.VersionManager.ValidateCurrent(new ConfigurationVersionValidationOptions());
            Assert.Empty(results.Errors);
            // The cycle is reported on exactly one series, and which of the two is not fixed, so
            // either id is accepted.
            Assert.Contains(Assert.Single(results.ObjectsResults, result => result.HasErrors).ObjectId, new[] { first.Id, second.Id });
            // Validating leaves LastValidationTime unset while the version still has an object
            // error.
            Assert.Null(application.VersionManager.GetCurrent().LastValidationTime);

            application.VersionManager.DeleteCurrent();
        }
    }
}

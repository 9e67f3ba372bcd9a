using FendaVia.Em2s.Metadata;
using FendaVia.Em2s.TimeSeries;
using Xunit;

namespace FendaVia.Em2s.Tests.Core
{
    /// <summary>
    /// The closing test of the foundations: the first commit's cloner and enum display names run on them.
    /// </summary>
    public class FoundationsTests
    {
        [Fact]
        public void ClonedEntitiesKeepSharedInstancesAndArraysSharedAndEnumMembersShowTheirResourceText()
        {
            var site = new CoreTestSite { Name = "site" };
            double[] levels = [1, 2];
            var first = new CoreTestPump { Name = "first", Levels = levels, Site = { Instance = site } };
            var second = new CoreTestPump { Name = "second", Levels = levels, Parent = site };

            CoreTestPump[] clones = new[] { first, second }.DeepCloneByPreservingReferences();

            Assert.Equal(["first", "second"], clones.Select(c => c.Name));
            Assert.NotSame(levels, clones[0].Levels);
            Assert.Same(clones[0].Levels, clones[1].Levels);
            Assert.NotSame(site, clones[0].Site.Instance);
            Assert.Same(clones[0].Site.Instance, clones[1].Parent);
            Assert.Equal("site", clones[1].Parent.Name);

            var model = new ModelMetadata([typeof(AggregateType)], false);
            Assert.Equal("Rectangle integral", model.GetDisplayName(AggregateType.RectangleIntegral).Value);
        }
    }
}

/*
 * Checks that geometry text round-trips through the provider's reader and writer. The line string
 * read has two points and is written back as the identical text.
 */
using FendaVia.Em2s.Geography;
using Xunit;

namespace FendaVia.Em2s.Tests.Geography
{
    public class TextGeometryServicesTests
    {
        [Fact]
        public void GeometryTextReadThroughTheProviderIsWrittenBackTheSame()
        {
            TextGeometryServiceProvider.Instance = new TextGeometryServices();

            var geometry = TextGeometryServiceProvider.Instance.CreateReader().Read("LINESTRING (1 2, 3 4.5)");

            Assert.Equal(2, geometry.NumPoints);
            Assert.Equal("LINESTRING (1 2, 3 4.5)", TextGeometryServiceProvider.Instance.CreateWriter().Write(geometry));
        }
    }
}

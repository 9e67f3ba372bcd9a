using FendaVia.Em2s.ComputeMethods.State;
using FendaVia.Em2s.Metadata;
using FendaVia.Em2s.TimeSeries;
using Xunit;

namespace FendaVia.Em2s.Tests.Core
{
    /// <summary>
    /// The closing test of the foundations: the enum members' display names come from their resources.
    /// </summary>
    public class FoundationsTests
    {
        [Fact]
        public void EnumMembersShowTheirResourceTextThroughTheModel()
        {
            var model = new ModelMetadata([typeof(AggregateType)], false);
            Assert.Equal("Rectangle integral", model.GetDisplayName(AggregateType.RectangleIntegral).Value);
            var states = new ModelMetadata([typeof(EquipmentChangeState)], false);
            Assert.Equal("Switch to on", states.GetDisplayName(EquipmentChangeState.OffToOn).Value);
        }
    }
}

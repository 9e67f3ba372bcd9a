/*
 * Registration for attaching a scalar time series. It keeps an optional default quantity, which
 * may be null, next to the tag and configuration action that the base configuration stores.
 */
namespace FendaVia.Em2s;

using System;
using FendaVia.Em2s.TimeSeries;

internal class AttachedScalarTimeSeriesRegistrationConfiguration : AttachedEntityRegistrationConfiguration<ScalarTimeSeries>
{
    internal AttachedScalarTimeSeriesRegistrationConfiguration(
        AttachedEntityTag tag, Enum defaultQuantity = null,
        Action<AttachedEntityConfigurationContext<ScalarTimeSeries>> configurationAction = null)
        : base(tag, configurationAction)
    {
        this.DefaultQuantity = defaultQuantity;
    }

    public Enum DefaultQuantity { get; }
}

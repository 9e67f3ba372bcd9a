/*
 * Record pairing a value type with its serializer type; equality compares both Type values.
 */
using System.Diagnostics.CodeAnalysis;

namespace FendaVia.Em2s.TimeSeries;

[ExcludeFromCodeCoverage]
public record BinaryTimeSeriesTypeSerializerRegistration(Type TypeValue, Type TypeSerializer);

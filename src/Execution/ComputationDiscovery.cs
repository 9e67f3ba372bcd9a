using FendaVia.Em2s.Collections;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.Execution
{
}

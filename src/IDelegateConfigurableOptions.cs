/*
 * Options that create the aggregator into which configurable options are added.
 */
namespace FendaVia.Em2s
{
  internal interface IDelegateConfigurableOptions
  {
    IDelegateConfigurableOptionsAggregator CreateAggregator();
  }
}

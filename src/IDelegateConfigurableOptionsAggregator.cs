/*
 * Collects configurable options, which are added one at a time through Add.
 */
namespace FendaVia.Em2s
{
  internal interface IDelegateConfigurableOptionsAggregator
  {
    void Add(IDelegateConfigurableOptions configurableDelegate);
  }
}

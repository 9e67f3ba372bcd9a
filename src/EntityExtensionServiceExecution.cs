/*
 * Builds the extension service from the execution application's three registries, so lookups see
 * whatever those registries hold.
 */
namespace FendaVia.Em2s;
using FendaVia.Em2s.Execution;

internal class EntityExtensionServiceExecution : EntityExtensionServiceBase
{
    public EntityExtensionServiceExecution(ExecutionApplicationConfiguration applicationConfiguration) : base(
        applicationConfiguration.AttachedProperties,
        applicationConfiguration.AttachedEntities,
        applicationConfiguration.AttachedScalarTimeSeries)
    {
    }
}

/*
 * Completes extra information on an array of entities, given a configuration repository and object
 * criteria.
 */
using FendaVia.Em2s.Configuration;

namespace FendaVia.Em2s.Entities
{
    internal interface IEntityAdditionalInformationProvider
    {
        void CompleteAdditionalInformation(IConfigurationRepository configurationRepository, ObjectCriteria criteria, IEntityBase[] entities);
    }
}

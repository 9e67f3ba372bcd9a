/*
 * Registers an entity store service by contract type, using either an implementation type or a
 * ready instance.
 */
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.Execution
{
    public interface IEntityStoreServiceRegistration
    {
        void RegisterEntityStoreService(System.Type contractType, System.Type implementationType);
        void RegisterEntityStoreService(System.Type contractType, object instance);
    }
}

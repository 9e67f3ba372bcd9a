/*
 * The three persistence actions on an object: add, update and delete.
 */
namespace FendaVia.Em2s.Data
{
    internal enum ObjectPersistenceActionType
    {
        Add,
        Update,
        Delete,
    }
}

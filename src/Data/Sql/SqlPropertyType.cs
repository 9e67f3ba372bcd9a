/*
 * Byte-backed property kind: Configuration 0, Simulation 1, User 2.
 */
namespace FendaVia.Em2s.Data.Sql;

internal enum SqlPropertyType : byte
{
    Configuration,
    Simulation,
    User
}

/*
 * Five task priority levels, from Lowest (0) to Highest (4).
 */
namespace FendaVia.Em2s.Execution
{
    public enum TaskPriority
    {
        Lowest,
        BelowNormal,
        Normal,
        AboveNormal,
        Highest
    }
}

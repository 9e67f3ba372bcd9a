namespace FendaVia.Em2s.Tests.Scheduling
{
    /// <summary>
    /// An entity that other entities have as their parent.
    /// </summary>
    public class StatelessFolder : EntityBase
    {
    }
}

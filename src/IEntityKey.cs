namespace FendaVia.Em2s
{
    /// <summary>
    /// The key that tells two entities apart: their identifier, their unique constraints or their place in an owning entity.
    /// </summary>
    public interface IEntityKey
    {
    }
}

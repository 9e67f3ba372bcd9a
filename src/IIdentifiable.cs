namespace FendaVia.Em2s
{
    /// <summary>
    /// An object with an identifier.
    /// </summary>
    /// <typeparam name="T">The type of the identifier.</typeparam>
    public interface IIdentifiable<out T>
    {
    }
}

namespace FendaVia.Em2s
{
    /// <summary>
    /// A dimension of physical quantities, like length, time or angle; units of the same
    /// dimension convert into one another.
    /// </summary>
    public interface IDimension
    {
    }
}

namespace FendaVia.Em2s
{
    /// <summary>
    /// The environment of the current process: the <see cref="IEnvironment"/> service that the default
    /// configurations of the applications register.
    /// </summary>
    public sealed class DefaultEnvironment : IEnvironment
    {
    }
}

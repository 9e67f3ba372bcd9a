/*
 * Names infrastructure features; each constant's value equals its own name.
 */
namespace FendaVia.Em2s
{
    public static class InfrastructureFeatures
    {
        public const string StatelessMode = "StatelessMode";
    }
}

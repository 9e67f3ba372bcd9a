/*
 * Lets a compute method be told whether to ignore invalid values and whether to ignore missing
 * values.
 */
namespace FendaVia.Em2s.ComputeMethods
{
    public interface IMethodWithInvalidAndMissingFiltering
    {
        bool IgnoreInvalidValues { get; set; }

        bool IgnoreMissingValues { get; set; }
    }
}

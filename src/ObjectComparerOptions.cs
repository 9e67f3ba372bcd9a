/*
 * Settings for ObjectComparer; IgnoreEntityReferences turns off entity reference comparison.
 */
namespace FendaVia.Em2s
{
    internal sealed class ObjectComparerOptions
    {
        public ObjectComparerOptions()
        {
        }

        public bool IgnoreEntityReferences { get; set; }
    }
}

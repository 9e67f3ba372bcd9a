/*
 * Maps an entity type to the attached property types registered for it.
 */
namespace FendaVia.Em2s;

internal class AttachedPropertyRegistrations : Dictionary<Type, List<Type>>
{
    public AttachedPropertyRegistrations()
    {
        
    }
}

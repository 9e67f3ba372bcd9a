/*
 * Pairs an entity reference resolution type with the application context it uses; the
 * parameterless constructor leaves both properties at their defaults.
 */
namespace FendaVia.Em2s.Entities
{
    public class EntityReferenceResolutionStrategy
    {
        public EntityReferenceResolutionStrategy() { }

        public EntityReferenceResolutionStrategy(EntityReferenceResolutionType type, IApplicationContext context)
        {
            Type = type;
            Context = context;
        }

        public IApplicationContext Context { get; }

        public EntityReferenceResolutionType Type { get; }
    }
}

using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Sets root for embedded entities, based on object visitor, with non-strict validation.
    /// </summary>
    internal sealed class EntityRootUpdater
    {
        private readonly IObjectVisitorContext context;

        /// <summary>
        /// Default constructor
        /// </summary>
        public EntityRootUpdater(IObjectVisitorContext context)
        {
            ValidationHelper.IsNotNull(context, nameof(context));
            this.context = context;
        }

        /// <summary>
        /// Updates root for all embedded entities.
        /// </summary>
        public void UpdateEntityRoot(IEnumerable<IEntityBase> entities)
        {
            // Each top-level entity starts as its own root.
            var stack = new Stack<(IEntityBase root, IEntityBase current)>(entities.Select(e => (e, e)));
            while (stack.Count > 0)
            {
                (IEntityBase root, IEntityBase current) = stack.Pop();
                // Only entities whose root differs are written, so unchanged entities are not
                // touched.
                if (current is IInnerObject inner && inner.Root != root)
                {
                    inner.Root = root;
                }
                // The traversal has no visited set; it relies on the embedded entity graph being
                // free of cycles.
                foreach (var item in ObjectHelper.GetEmbeddedEntities(current, context))
                {
                    if (item.Instance != null)
                    {
                        // The pushed root is the top-level entity, so each embedded entity at any
                        // depth gets the same root.
                        stack.Push((root, item.Instance));
                    }
                }
            }
        }
    }
}

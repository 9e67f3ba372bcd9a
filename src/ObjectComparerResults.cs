/*
 * Carries the outcome of one comparison: the two compared objects and a read-only view of the
 * differences found. AreEqual is true exactly when that list is empty.
 */
namespace FendaVia.Em2s
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    internal sealed class ObjectComparerResults
    {
        private readonly IObjectBase object1;
        private readonly IObjectBase object2;
        private readonly ReadOnlyCollection<ObjectComparerDifference> differences;

        internal ObjectComparerResults(
            IObjectBase object1,
            IObjectBase object2,
            IList<ObjectComparerDifference> differences)
        {
            ValidationHelper.IsNotNull(object1, "object1");
            ValidationHelper.IsNotNull(object2, "object2");
            ValidationHelper.AllItemsAreNotNull(differences, "differences");

            this.object1 = object1;
            this.object2 = object2;
            // ReadOnlyCollection wraps the given list rather than copying it, and callers cannot
            // add differences through Differences.
            this.differences = new ReadOnlyCollection<ObjectComparerDifference>(differences);
        }

        public IObjectBase Object1
        {
            get { return this.object1; }
        }

        public IObjectBase Object2
        {
            get { return this.object2; }
        }

        public ReadOnlyCollection<ObjectComparerDifference> Differences
        {
            get { return this.differences; }
        }

        /// <summary>
        /// Derived from Differences on each read, so it reflects the list at that moment.
        /// </summary>
        public bool AreEqual
        {
            get
            {
                if (this.Differences.Count > 0)
                {
                    return false;
                }

                return true;
            }
        }
    }
}

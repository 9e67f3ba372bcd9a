/*
 * An immutable ordering rule: the object Before is persisted ahead of After. A null After stands
 * for every tracked object that references Before, as ObjectDependencyPersistenceGraph.Add expands
 * it.
 */
using System;
using System.Diagnostics.Contracts;
using Contract = System.Diagnostics.Contracts.ContractReboot;

namespace FendaVia.Em2s.Data
{
    internal sealed class ObjectDependencyPersistenceConstraint
    {
        private readonly Guid before;
        private readonly Guid? after;

        public ObjectDependencyPersistenceConstraint(Guid before, Guid? after)
        {
            before.IsValidId(nameof(before));
            after.IsValidId(nameof(after));
            // Equal ids are rejected only when After is set.
            Contract.Requires<ArgumentException>(after == null || before != after);

            this.after = after;
            this.before = before;
        }

        public Guid? After => after;

        public Guid Before => before;

        public override string ToString()
        {
            return "{0} -> {1}".FormatCurrentCulture(Before, StringHelper.ToString(After));
        }
    }
}

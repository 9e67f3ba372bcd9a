using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace FendaVia.Em2s.Collections
{
    /// <summary>
    /// A step of the exploration of a graph in edge order (see <see cref="Graph{TValue, TEdge}.GetExplorationSteps"/>):
    /// the values of nodes whose predecessors all belong to earlier steps.
    /// </summary>
    /// <typeparam name="TValue">The type of the values held by the nodes.</typeparam>
    public sealed class GraphExplorationStep<TValue>
    {
        /// <summary>
        /// Creates a step.
        /// </summary>
        /// <param name="values">The values of the nodes of the step.</param>
        internal GraphExplorationStep(IList<TValue> values)
        {
            this.Values = new ReadOnlyCollection<TValue>(values);
        }

        /// <summary>
        /// Gets the values of the nodes of the step, in the order the nodes were added to the graph.
        /// </summary>
        public ReadOnlyCollection<TValue> Values { get; }
    }
}

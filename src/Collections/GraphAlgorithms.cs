using System.Collections.Generic;

namespace FendaVia.Em2s.Collections
{
    /// <summary>
    /// Algorithms on <see cref="Graph{TValue, TEdge}"/>.
    /// </summary>
    public static class GraphAlgorithms
    {
        /// <summary>
        /// Finds cycles of a graph with a depth first search following the edges from each node in the
        /// order the nodes were added. Each edge leading back to a node of the current search path closes
        /// one reported cycle, so a graph has cycles exactly when at least one is reported, every node
        /// with an edge to itself is reported as a cycle of one node, and no cycle is reported twice.
        /// Not every elementary cycle is listed: only one per edge that closes a cycle during the search.
        /// </summary>
        /// <typeparam name="TValue">The type of the values held by the nodes.</typeparam>
        /// <typeparam name="TEdge">The type of the values held by the edges.</typeparam>
        /// <param name="graph">The graph.</param>
        /// <returns>The cycles found; an empty array when the graph has none.</returns>
        public static GraphCycle<TValue, TEdge>[] FindCycles<TValue, TEdge>(Graph<TValue, TEdge> graph)
        {
            ValidationHelper.IsNotNull(graph, nameof(graph));

            var cycles = new List<GraphCycle<TValue, TEdge>>();
            // Nodes absent from the dictionary are not visited yet; true marks a node on the current
            // search path, false a node whose search is over.
            var onPath = new Dictionary<Node<TValue, TEdge>, bool>();
            var path = new List<Node<TValue, TEdge>>();
            var nextSuccessor = new List<int>();

            foreach (var root in graph.Nodes)
            {
                if (onPath.ContainsKey(root))
                {
                    continue;
                }

                onPath[root] = true;
                path.Add(root);
                nextSuccessor.Add(0);

                // The search is iterative, so long dependency chains do not exhaust the call stack.
                while (path.Count > 0)
                {
                    var top = path.Count - 1;
                    var node = path[top];
                    if (nextSuccessor[top] == node.Successors.Count)
                    {
                        onPath[node] = false;
                        path.RemoveAt(top);
                        nextSuccessor.RemoveAt(top);
                        continue;
                    }

                    var successor = node.Successors[nextSuccessor[top]++];
                    if (!onPath.TryGetValue(successor, out var isOnPath))
                    {
                        onPath[successor] = true;
                        path.Add(successor);
                        nextSuccessor.Add(0);
                    }
                    else if (isOnPath)
                    {
                        // The path runs from the successor to this node; the cycle lists it backwards,
                        // from this node to the successor.
                        var cycle = new List<Node<TValue, TEdge>>();
                        for (int i = top; path[i] != successor; i--)
                        {
                            cycle.Add(path[i]);
                        }

                        cycle.Add(successor);
                        cycles.Add(new GraphCycle<TValue, TEdge>(cycle));
                    }
                }
            }

            return cycles.ToArray();
        }
    }
}

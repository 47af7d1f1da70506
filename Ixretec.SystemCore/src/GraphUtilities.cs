/*
 * Reorders a list in place into a short visiting order, in the manner of Christofides' heuristic.
 * It builds a tree linking every node, pairs the tree's odd-degree nodes with extra edges, and
 * walks an Eulerian tour. Repeated visits are then dropped. The work uses a pooled Graph<T> and
 * borrowed sets and lists, each returned when its using block ends. weightFunc supplies the cost
 * between two nodes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Ixretec.SystemCore
{
    public static class GraphUtilities
    {
        private static class GraphCache<T>
        {
            /// <summary>
            /// Each T gets its own pool. The second delegate clears a graph.
            /// </summary>
            public static readonly ReleasePool<Graph<T>> pool = new ReleasePool<Graph<T>>(() => new Graph<T>(), x =>
            {
                x.Clear();
            });
        }

        public static void GetMinPathRoute<T>(List<T> nodes, Func<T, T, float> weightFunc)
        {
            // Lists of three or fewer nodes keep their given order.
            if (nodes.Count <= 3)
            {
                return;
            }

            using (var graphScope = GraphCache<T>.pool.AcquireScoped())
            {
                var graph = graphScope.Value;
                using (var closestNodes = CollectionCache.GetHashSetScoped<T>())
                {
                    var closestNodesSet = closestNodes.Value;
                    // Each node is linked one way to its nearest earlier node, so the edges form a
                    // tree over all nodes. For A, B, C, D: A stands alone, B links to A, and C
                    // links to whichever of A and B is nearer. This greedy tree need not be a
                    // minimum spanning tree.
                    foreach (T baseNode in nodes)
                    {
                        float closestDist = float.MaxValue;
                        T closestNode = default(T);
                        bool hasClosest = false;
                        foreach (T closeNode in closestNodesSet)
                        {
                            float dist = weightFunc(baseNode, closeNode);
                            if (dist < closestDist)
                            {
                                closestDist = dist;
                                closestNode = closeNode;
                                hasClosest = true;
                            }
                        }
                        if (hasClosest)
                        {
                            graph.AddEdge(baseNode, closestNode, closestDist, false);
                        }
                        else
                        {
                            graph.AddNode(baseNode);
                        }
                        closestNodesSet.Add(baseNode);
                    }
                }
                
                using(var oddDegreeNodes = CollectionCache.GetListScoped<T>() )
                {
                    var oddNodes = oddDegreeNodes.Value;
                    foreach(T node in nodes)
                    {
                        // Edges here are one-way, so degree counts each link once per endpoint. A
                        // tree always has an even number of odd-degree nodes.
                        if ( graph.GetVertexDegree( node ) % 2 == 1 )
                        {
                            oddNodes.Add( node );
                        }
                    }

                    using(var connectedNodes = CollectionCache.GetHashSetScoped<T>())
                    {
                        var connectedNodesSet = connectedNodes.Value;
                        // Each unpaired odd node links to its nearest later unpaired one. The
                        // unpaired count drops by two at each pairing and starts even, so a
                        // partner always exists.
                        for(int i = 0; i < oddNodes.Count; ++i)
                        {
                            if( connectedNodesSet.Contains( oddNodes[i] ) == false )
                            {
                                float closestDist = float.MaxValue;
                                T closestNode = default(T);
                                for(int j = i + 1; j < oddNodes.Count; ++j)
                                {
                                    if( connectedNodesSet.Contains( oddNodes[j] ) == false )
                                    {
                                        float dist = weightFunc(oddNodes[i], oddNodes[j]);
                                        if(dist < closestDist)
                                        {
                                            closestDist = dist;
                                            closestNode = oddNodes[j];
                                        }
                                    }
                                }

                                connectedNodesSet.Add(oddNodes[i]);
                                connectedNodesSet.Add(closestNode);
                                graph.AddEdge(oddNodes[i], closestNode, closestDist, false);
                            }
                        }
                    }
                }
                

                // Once every degree is even and the graph is connected, the tour covers every
                // edge. It overwrites nodes, starting and ending at the original nodes[1].
                graph.DoEulerianTour(nodes);

                using(var visited = CollectionCache.GetHashSetScoped<T>())
                {
                    var visitedSet = visited.Value;
                    // Scanning from the end keeps each node's last occurrence. The tour's leading
                    // copy of its start node is therefore the one dropped.
                    for(int i = nodes.Count - 1; i >= 0; --i)
                    {
                        T node = nodes[i];
                        if(visitedSet.Contains(node))
                        {
                            nodes.RemoveAt(i);
                        }
                        else
                        {
                            visitedSet.Add(node);
                        }
                    }
                }
            }
        }
    }
}

/*
 * Holds a graph as a set of nodes and a list of directed, weighted edges, and offers degree
 * counts, an Eulerian walk and all-pairs shortest paths. AddEdge also registers both endpoints
 * and, by default, a reverse edge, so most links are stored twice. CalculateAllPaths hands the
 * node set and edge list to AllPaths, which runs Floyd–Warshall once in its constructor. Later
 * distance, reachability and route queries read its tables, so changes to the graph after that
 * call do not reach an existing AllPaths.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Ixretec.SystemCore
{
	public class Graph<T> {

		public struct Edge {
			public T Start { get; }
			public T End { get; }
			public float Distance { get; }

			public Edge( T start, T end, float distance ) {
				Start = start;
				End = end;
				Distance = distance;
			}
		}

		public int NumNodes => this.nodes.Count;
		
		private HashSet<T> nodes = new HashSet<T>();
		private List<Edge> edges = new List<Edge>();

		/// <summary>
		/// A shared comparer for T, because == cannot be used on an unconstrained type parameter.
		/// </summary>
		private static EqualityComparer<T> cDEFAULT_COMPARER = EqualityComparer<T>.Default;
		
		public Graph() {}
		public void Clear() {
			this.nodes.Clear();
			this.edges.Clear();
		}
		
		public void AddNode( T node ) {
			this.nodes.Add( node );
		}
		
		public void AddEdge( T start, T end, float distance = 1.0f, bool symmetric = true ) {
			this.AddNode( start );
			this.AddNode( end );
			this.edges.Add( new Edge( start, end, distance ) );
			// A self-loop gets no mirror edge, so it is stored once.
			if(symmetric == true && Graph<T>.cDEFAULT_COMPARER.Equals(start, end) == false)
				this.edges.Add( new Edge( end, start, distance ) );
		}
		
		public AllPaths CalculateAllPaths() {
			return new AllPaths( this.nodes, this.edges );
		}
		
		/// <summary>
		/// Sums the in and out counts. A symmetric link therefore adds 2 to each endpoint, and a
		/// one-way edge adds 1.
		/// </summary>
		public int GetVertexDegree( T node ) {
			return this.GetVertextInDegree( node ) + this.GetVertextOutDegree( node );
		}
		
		public int GetVertextOutDegree( T node ) {
			int degree = 0;
			foreach ( Edge edge in this.edges ) {
				if( Graph<T>.cDEFAULT_COMPARER.Equals(edge.Start, node) == true )
				{
					++degree;
				}
			}
			return degree;
		}
		
		public int GetVertextInDegree( T node ) {
			int degree = 0;
			foreach ( Edge edge in this.edges ) {
				if( Graph<T>.cDEFAULT_COMPARER.Equals(edge.End, node) == true )
				{
					++degree;
				}
			}
			return degree;
		}
		
		/// <summary>
		/// Hierholzer's walk. Edges match at either end, and each stored edge is used once, so a
		/// symmetric pair is walked twice. travelList is a stack: from its top vertex one unused
		/// edge is taken and its far end pushed; when none is left, the vertex moves to tour. With
		/// no edges the tour is empty, and only edges reachable from the first edge's start are
		/// covered. Example: A-B, B-C, C-A yields A, B, C, A.
		/// </summary>
		public void DoEulerianTour( List<T> tour ) {
			tour.Clear();
			if ( this.edges.Count == 0 )
			{
				return;
			}

			using( var edgeListScope = CollectionCache.GetListScoped<Graph<T>.Edge>() )
			using( var travelListScope = CollectionCache.GetListScoped<T>() )
			{
				var edgesCopy = edgeListScope.Value;
				foreach( Edge edge in this.edges )
				{
					edgesCopy.Add( edge );
				}

				var travelList = travelListScope.Value;
				travelList.Add( this.edges[ 0 ].Start );
				while ( travelList.Count > 0 )
				{
					int index = travelList.Count - 1;
					T vertex = travelList[ index ];

					int usedEdgeIndex = -1;
					for( int i = edgesCopy.Count - 1; i >= 0; --i )
					{
						if ( Graph<T>.cDEFAULT_COMPARER.Equals(vertex, edgesCopy[ i ].Start) )
						{
							usedEdgeIndex = i;
							travelList.Add( edgesCopy[ i ].End );
							break;
						}

						if ( Graph<T>.cDEFAULT_COMPARER.Equals(vertex, edgesCopy[ i ].End) )
						{
							usedEdgeIndex = i;
							travelList.Add( edgesCopy[ i ].Start );
							break;
						}
					}
					if ( usedEdgeIndex != -1 )
					{
						edgesCopy.RemoveAt( usedEdgeIndex );
					}
					else
					{
						tour.Add( vertex );
						travelList.RemoveAt( index );
					}
				}
			}
		}
		
		public class AllPaths {
			private float[,] distances;
			private int[,] next;
			private List<T> nodes;
			private Dictionary<T, int> nodeIndices;

			public List<T> Nodes => this.nodes;
			
			/// <summary>
			/// Indices follow the HashSet's enumeration order. Every edge endpoint has one, because
			/// AddEdge also adds the nodes.
			/// </summary>
			public AllPaths( HashSet<T> _nodes, List<Edge> edges ) {
				this.nodes = _nodes.ToList();
				this.nodeIndices = new Dictionary<T, int>();
				for ( int i = 0; i < this.nodes.Count; ++i )
					this.nodeIndices[ this.nodes[ i ] ] = i;

				this.distances = new float[ this.nodes.Count, this.nodes.Count ];
				this.next = new int[ this.nodes.Count, this.nodes.Count ];
				// float.MaxValue means no path and -1 means no next step. The diagonal is not
				// zeroed, so a node reaches itself only through a cycle.
				this.distances.Fill( float.MaxValue );
				this.next.Fill( -1 );
				
				foreach ( Edge edge in edges ) {
					int u = this.nodeIndices[ edge.Start ];
					int v = this.nodeIndices[ edge.End ];
					float distance = edge.Distance;
					this.distances[ u, v ] = Mathf.Min( this.distances[ u, v ], distance );
					this.next[ u, v ] = v;
				}

				for ( int k = 0; k < this.nodes.Count; ++k ) {
					for ( int i = 0; i < this.nodes.Count; ++i ) {
						for ( int j = 0; j < this.nodes.Count; ++j ) {
							// Pairs with an unreachable leg are skipped, so the sentinel is never
							// summed into a real distance.
							if ( this.distances[ i, k ] < float.MaxValue && this.distances[ k, j ] < float.MaxValue ) {
								float dThroughK = this.distances[ i, k ] + this.distances[ k, j ];
								if ( this.distances[ i, j ] > dThroughK ) {
									this.distances[ i, j ] = dThroughK;
									// next[i,j] holds the first hop from i toward j. Routing
									// through k reuses the first hop toward k.
									this.next[ i, j ] = this.next[ i, k ];
								}
							}
						}
					}
				}
			}
			
			public float GetPathDistance( T startNode, T endNode ) {
				// A node that is not in the table becomes -1, which goes to the array's
				// GetOrDefault with float.MaxValue as the fallback.
				int u = this.nodeIndices.GetOrDefault( startNode, -1 );
				int v = this.nodeIndices.GetOrDefault( endNode, -1 );
				return this.distances.GetOrDefault(u,v, float.MaxValue);
			}
			
			public bool IsConnected( T startNode, T endNode ) {
				return this.GetPathDistance( startNode, endNode ) < float.MaxValue;
			}

			public bool GetPath(T startNode, T endNode, ref List<T> path) {
				if (path == null)
					path = new List<T>();
				path.Clear();
				int u = this.nodeIndices.GetOrDefault( startNode, -1 );
				int v = this.nodeIndices.GetOrDefault( endNode, -1 );
				if ( this.next.GetOrDefault( u, v, -1 ) == -1 )
				{
					return false;
				}

				int pathIndex = u;
				path.Add( this.nodes[ pathIndex ] );
				// The walk follows next[.,v] from u. The 2N bound stops a cycle in the table;
				// reaching it logs an error but still returns true with the partial path. Example:
				// for A→B→C, next[A,C] is B, so the path is A, B, C.
				int numVertices = 2 * this.nodes.Count;
				for(int i = 0; i <= numVertices; ++i)
				{
					if ( pathIndex == v )
					{
						break;
					}

					pathIndex = this.next[ pathIndex, v ];
					path.Add( this.nodes[ pathIndex ] );

					if ( i == numVertices )
						Debug.LogError("[System] Infinite loop detected in Graph.GetPath");
				}
				return true;
			}
			
			public List<T> GetPath(T startNode, T endNode) {
				List<T> pathList = new List<T>();
				this.GetPath( startNode, endNode, ref pathList );
				return pathList;
			}
		}
	}
}

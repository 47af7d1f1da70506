using System.Collections.Generic;
using UnityEngine;

namespace Ixretec.SystemCore {
	/// <summary>
	/// A Quad-tree (2D-Binary Tree) struct
	/// </summary>
	/// <typeparam name="T">The 1st type parameter.</typeparam>
	public class LooseQuadTree<T> : ISpatialPartition<T> {
		/// <summary>
		/// !!!DEBUG ONLY!!!
		/// </summary>
		/// <returns>The y extents.</returns>
		public float GetYExtents {
			get {
				return yExtents;
			}
		}

		/// <summary>
		/// The way for this quad tree to know how tall objects in this tree are (The larger this value is, the slower this tree's performance will be)
		/// </summary>
		private float yExtents = 1;

		private Dictionary<T, Bounds> allInstances;

		/// <summary>
		/// The head of this quad tree
		/// </summary>
		private LooseQuadTreeNode<T> head;

		/// <summary>
		/// Constructs a new quad-tree struct
		/// </summary>
		/// <param name="maxDepth">The maximum depth of this tree (it's probably better to make it as deep as possible)</param>
		/// <param name="edgeExpansion">a(-depth) (determines the width of each sub-quad-node)</param>
		public LooseQuadTree(int maxDepth, float edgeExpansion) {
			// A placeholder root that mainly carries maxDepth and edgeExpansion; the first Add
			// replaces it.
			head = new LooseQuadTreeNode<T>(Vector3.zero, Vector3.one, maxDepth, 0, edgeExpansion);
			allInstances = new Dictionary<T, Bounds>();
		}

		/// <summary>
		/// Adds an object to this quad-tree struct.  It is highly recommended as strongly advised as I can do it that you override GetHashCode()
		/// </summary>
		/// <param name="obj">The object to be added.</param>
		/// <param name="bounds">The bounds of the object to be added.</param>
		public void Add(T obj, Bounds bounds) {
			if(!TypeCache<T>.IsValueType && obj == null) {
				return;
			}

			// The first object sets the root: it is centred on the object at y = 0 with three
			// times the object's extents.
			if(allInstances.Count == 0) {
				var center = bounds.center;
				center.y = 0;

				Vector3 rootSize = bounds.extents * 3;

				head = new LooseQuadTreeNode<T>(center, rootSize, head.MaxDepth, 0, head.EdgeExpansion);
			}

			// Added before any tree insertion, so the rebuild loop below also reinserts this
			// object. It also throws on duplicates before the tree changes.
			allInstances.Add(obj, bounds);

			// The height is measured from the root centre, and yExtents only ever grows.
			var newverticalExtents = Mathf.Max(Mathf.Abs(head.expandedBounds.center.y - bounds.max.y), Mathf.Abs(head.expandedBounds.center.y - bounds.min.y));
			if(newverticalExtents > yExtents) {
				yExtents = newverticalExtents;
			}

			if(head.InBounds(bounds)) {
				head.Add(obj, bounds, yExtents);
			} else {
				head.ExpandToContain(bounds);
				// A fresh root replaces the expanded one and every object is reinserted, so each
				// out-of-bounds Add costs O(N).
				head = new LooseQuadTreeNode<T>(head.Center, head.RootExtents, head.MaxDepth, 0, head.EdgeExpansion);
				foreach(var kvp in allInstances) {
					head.Add(kvp.Key, kvp.Value, yExtents);
				}
			}
		}

		/// <summary>
		/// Removes the specified object from this quad-tree.
		/// </summary>
		/// <param name="obj">The object to remove.</param>
		public void Remove(T obj) {
			// A null key would make the dictionary throw, so null reference values are skipped.
			if((TypeCache<T>.IsValueType || obj != null) && allInstances.ContainsKey(obj)) {
				// The stored bounds are used so removal follows the same tree path as insertion.
				head.Remove(obj, allInstances[obj]);
				allInstances.Remove(obj);
			}
		}

		/// <summary>
		/// Cull objects against the specified set of view-frustum planes
		/// </summary>
		/// <param name="results">The list to add results to</param>
		/// <param name="planes">The view-frustum planes to check</param>
		public void Cull(List<T> results, Plane[] planes) {
			using(new UnityProfileScope("LooseQuadTreeSpatialPartition.Culling", true)) {
				// debugDepth is static, so changing it affects culling in every tree of every T.
				head.Cull(results, planes, allInstances, debugDepth);
			}
		}

		/// <summary>
		/// Return how many objects are in this quad-tree.
		/// </summary>
		/// <returns>The amount of non-null objects in this quad-tree</returns>
		public int Count() {
			return allInstances.Count;
		}

		/// <summary>
		/// Check to see if this quad-tree contains this object
		/// </summary>
		/// <returns><c>true</c> if <paramref name="obj"/> is in this tree, <c>false</c> otherwise</returns>
		/// <param name="obj">The object to check for</param>
		public bool Contains(T obj) {
			return allInstances.ContainsKey(obj);
		}

		/// <summary>
		/// !!!DEBUG ONLY!!!
		/// </summary>
		/// <returns>The root quad node of this tree</returns>
		public LooseQuadTreeNode<T> Debug() {
			return head;
		}

		public static int debugDepth = -1;
	}
}

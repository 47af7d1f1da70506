using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Ixretec.SystemCore {
	/// <summary>
	/// A binary-tree node where instances are mapped to a 2d-plane.
	/// </summary>
	/// <typeparam name="T">The 1st type parameter.</typeparam>
	public class LooseQuadTreeNode<T> {
		public Vector3 Center {
			get {
				return bounds.center;
			}
		}

		public Vector3 RootExtents {
			get {
				return rootExtents;
			}
		}

		public LooseQuadTreeNode<T>[] Children {
			get {
				return quads;
			}
		}

		public bool IsDivided {
			get {
				return isDivided;
			}
		}

		public int InstanceCount {
			get {
				return instances.Count();
			}
		}

		public int MaxDepth {
			get {
				return maxDepth;
			}
		}

		public int Depth {
			get {
				return depth;
			}
		}

		public float EdgeExpansion {
			get {
				return edgeExpansion;
			}
		}

		private List<T> instances;

		private Vector3 rootExtents;
		private Bounds bounds;
		/// <summary>
		/// This is the loose bounds used for containment and culling. It is public and mutable, so
		/// outside writes change which objects fit here.
		/// </summary>
		public Bounds expandedBounds;
		private float edgeExpansion;

		private int maxDepth;
		private int depth;
		private bool isDivided;
		private LooseQuadTreeNode<T>[] quads;

		/// <summary>
		/// Initializes a new instance of the <see cref="LooseQuadTreeNode`1"/> class.
		/// </summary>
		/// <param name="center">The 3D center position (XZ used) of this quad-node</param>
		/// <param name="rootExtents">The extents of the root (Extents are half of the size)</param>
		/// <param name="maxDepth">The maximum depth of this tree</param>
		/// <param name="depth">The depth of this quad-node</param>
		/// <param name="edgeExpansion">The amount of increase both sub-divided quad-nodes will increase in size (calculated as a(-depth))</param>
		public LooseQuadTreeNode(Vector3 center, Vector3 rootExtents, int maxDepth, int depth, float edgeExpansion) {
			// Factors below 1 would shrink children beneath their nominal cell, so they are
			// clamped to 1.
			if(edgeExpansion < 1)
				edgeExpansion = 1;

			// A depth of at least 1 ensures the root always subdivides at least once.
			if(maxDepth < 1)
				maxDepth = 1;

			this.maxDepth = maxDepth;
			this.depth = depth;
			this.edgeExpansion = edgeExpansion;
			this.isDivided = false;
			this.rootExtents = rootExtents;
			// The size halves at each depth. Example: root extents (4,1,4) at depth 2 give size
			// (2,0.5,2).
			this.bounds = new Bounds(center, rootExtents * 2.0f / Mathf.Pow(2, depth));
			this.expandedBounds = new Bounds(
				this.bounds.center,
				this.bounds.size * (depth == 0 ? 1 : edgeExpansion)
				);
			this.instances = new List<T>();
			this.quads = new LooseQuadTreeNode<T>[4];
		}

		/*
			  y  +---+---+
				 | 0 | 1 |
				 |---+---|
				 | 3 | 2 |
				 +---+---+ 
				   x
			*/

		private void Subdivide() {
			// Children get rootExtents with Y zeroed. Their size still comes from rootExtents /
			// 2^depth, so XZ keeps halving while Y starts at 0 until Add raises it.
			quads[0] = new LooseQuadTreeNode<T>(
				bounds.center + MathUtilities.Multiply(bounds.extents, Vector3.right + Vector3.forward) / 2,
				MathUtilities.Multiply(rootExtents, Vector3.right + Vector3.forward),
				maxDepth,
				depth + 1,
				edgeExpansion);
			quads[1] = new LooseQuadTreeNode<T>(
				bounds.center + MathUtilities.Multiply(bounds.extents, Vector3.left + Vector3.forward) / 2,
				MathUtilities.Multiply(rootExtents, Vector3.right + Vector3.forward),
				maxDepth,
				depth + 1,
				edgeExpansion);
			quads[2] = new LooseQuadTreeNode<T>(
				bounds.center + MathUtilities.Multiply(bounds.extents, Vector3.left + Vector3.back) / 2,
				MathUtilities.Multiply(rootExtents, Vector3.right + Vector3.forward),
				maxDepth,
				depth + 1,
				edgeExpansion);
			quads[3] = new LooseQuadTreeNode<T>(
				bounds.center + MathUtilities.Multiply(bounds.extents, Vector3.right + Vector3.back) / 2,
				MathUtilities.Multiply(rootExtents, Vector3.right + Vector3.forward),
				maxDepth,
				depth + 1,
				edgeExpansion);
			isDivided = true;
		}

		/// <summary>
		/// Adds an object to this quad-node
		/// </summary>
		/// <param name="obj">The object to track</param>
		/// <param name="bounds">The bounds of the object</param>
		/// <param name="yExtents">The maximum known y-extents of any element in this tree</param>
		public void Add(T obj, Bounds bounds, float yExtents) {
			// The node height is raised to the tallest object seen, so the XZ-only InBounds test
			// is not defeated by culling on a flat box.
			if(yExtents > expandedBounds.extents.y) {
				this.bounds.extents = MathUtilities.SetY(this.bounds.extents, yExtents);
				this.expandedBounds.size = this.bounds.size * (depth == 0 ? 1 : edgeExpansion);
			}

			// Subdividing happens on the first Add, not when the node is built, so empty trees
			// stay shallow.
			if(depth < maxDepth && !isDivided)
				Subdivide();

			if(isDivided) {
				var index = GetIndex(bounds);
				// An object that fits no single child stays at this level.
				if(index != -1) {
					quads[index].Add(obj, bounds, yExtents);
					return;
				}
			}

			instances.Add(obj);
		}

		/// <summary>
		/// Checks which sub-quad a specific bounds falls in.
		/// </summary>
		/// <returns>The index.</returns>
		/// <param name="b">Bound.</param>
		public int GetIndex(Bounds b) {
			if(isDivided) {
				var index = 0;
				var min = 0f;

				/*
						y  +---+---+
							 | 0 | 1 |
							 |---+---|
							 | 3 | 2 |
							 +---+---+ 
							   x
						*/

				for(int i = 0; i < quads.Length; i++) {
					// The nearest child centre in XZ is picked, then checked for full containment;
					// only that one candidate is tried.
					var x = (quads[i].bounds.center.x - b.center.x);
					var z = (quads[i].bounds.center.z - b.center.z);
					var dist = x * x + z * z;
					// The i == 0 test seeds min from the first child, because the initial 0 would
					// otherwise beat every distance.
					if(dist < min || i == 0) {
						min = dist;
						index = i;
					}
				}

				if(quads[index].InBounds(b)) {
					return index;
				}
			}

			return -1;
		}

		/// <summary>
		/// Removes the specified object from this quad-node
		/// </summary>
		/// <param name="obj">The object to remove.</param>
		/// <param name="bound">The object's bounds.</param>
		public void Remove(T obj, Bounds bound) {
			// This must follow the same path Add took, so the bounds passed in must be the ones
			// the object was added with.
			int index = GetIndex(bound);
			if(index == -1) {
				instances.Remove(obj);
			} else {
				quads[index].Remove(obj, bound);
			}
		}

		/// <summary>
		/// Expands the bounds of this quad-node to hold all of it's objects and all of the specified bounds.
		/// </summary>
		/// <param name="bounds">An object that should become a member of this tree</param>
		public void ExpandToContain(Bounds bounds) {
			this.bounds.Encapsulate(bounds);
			// After enclosing the bounds, the size is scaled by edgeExpansion, leaving margin so
			// the next few additions do not force another rebuild.
			this.bounds.size = this.bounds.size * edgeExpansion;
			this.expandedBounds.center = this.bounds.center;
			this.expandedBounds.size = this.bounds.size;
			this.rootExtents = this.bounds.extents;
		}

		/// <summary>
		/// Culls the instances in this quad-node and all children quad-nodes against the specified set of planes
		/// </summary>
		/// <param name="results">List to add culling results to</param>
		/// <param name="planes">Planes to check frustum</param>
		/// <param name="allInstances">The bounds of every object in the tree</param>
		/// <param name="debugDepth">Which depth to perform culling operations for (or -1 for all)</param>
		public void Cull(List<T> results, Plane[] planes, Dictionary<T, Bounds> allInstances, int debugDepth) {
			// Empty leaf nodes skip the plane test altogether.
			if(!isDivided && instances.Count == 0)
				return;

			// Loose bounds are tested, because children may hold objects that stick out past their
			// nominal cell.
			if(!GeometryUtility.TestPlanesAABB(planes, expandedBounds))
				return;

			// When debugDepth is not -1, only that depth's own instances are reported, but deeper
			// nodes are still visited.
			if(this.depth == debugDepth || debugDepth == -1) {
				for(int i = 0; i < instances.Count; i++) {
					var obj = instances[i];
					var bounds = allInstances[obj];

					if(GeometryUtility.TestPlanesAABB(planes, bounds)) {
						results.Add(obj);
					}
				}
			}

			if(isDivided) {
				for(int i = 0; i < this.quads.Length; i++) {
					quads[i].Cull(results, planes, allInstances, debugDepth);
				}
			}
		}

		/// <summary>
		/// Returns whether or not the specified bounds falls entirely inside of this quad-node's extents
		/// </summary>
		/// <returns><c>true</c>, if bounds is within the extents of this quad-node, <c>false</c> otherwise.</returns>
		/// <param name="bounds">The bounding area.</param>
		public bool InBounds(Bounds bounds) {
			// Only X and Z are compared; height is handled through the node's Y extents instead.
			if(expandedBounds.max.x < bounds.max.x)
				return false;
			if(expandedBounds.min.x > bounds.min.x)
				return false;

			if(expandedBounds.max.z < bounds.max.z)
				return false;
			if(expandedBounds.min.z > bounds.min.z)
				return false;

			return true;
		}
	}
}

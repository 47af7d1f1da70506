using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Ixretec.SystemCore {
	/// <summary>
	/// The "Naive" solution to tracking space.  Instances are just kept in a giant, flat list, resulting in O(N) checks for everything.
	/// Only use for debugging/profiling purposes, or if the amount of objects in an area is significantly smaller than a quad-tree node capacity, as that would be NLog(N).
	/// </summary>
	/// <typeparam name="T">The 1st type parameter.</typeparam>
	public class LinearSpatialPartition<T> : ISpatialPartition<T> {
		private Dictionary<T, Bounds> allInstances;

		/// <summary>
		/// Initializes a new instance of the <see cref="LinearSpatialPartition`1"/> class.
		/// </summary>
		public LinearSpatialPartition() {
			allInstances = new Dictionary<T, Bounds>();
		}

		/// <summary>
		/// Adds an object's bounds to this spatial partition object.
		/// </summary>
		/// <param name="obj">The object to add (such as a MonoBehavior)</param>
		/// <param name="bounds">The object's bounds</param>
		public void Add(T obj, Bounds bounds) {
			// Dictionary.Add throws if obj is already present, so re-adding an object needs Remove
			// first.
			allInstances.Add(obj, bounds);
		}

		/// <summary>
		/// Removes the object from this spatial partition object.
		/// </summary>
		/// <param name="obj">The object to remove.</param>
		public void Remove(T obj) {
			// A null key would make Dictionary.Remove throw, so null is ignored instead.
			if(obj != null)
				allInstances.Remove(obj);
		}

		/// <summary>
		/// Iterates over every existing object in this spatial partition, and performing a test against the view frustum planes.
		/// This version uses Linear (i.e. O(N)) time to iterate over every object.
		/// </summary>
		/// <param name="results">A reference to a list to add all passing instances</param>
		/// <param name="planes">The view frustum to cull with</param>
		public void Cull(List<T> results, Plane[] planes) {
			// The whole scan is timed under a single profiler label.
			using (new UnityProfileScope("LinearSpatialPartition.Culling", true)) {
				foreach(var kvp in allInstances) {
					var obj = kvp.Key;
					var bounds = kvp.Value;

					// Each object's stored bounds are tested against the frustum planes one by
					// one, which is the O(N) cost.
					if(GeometryUtility.TestPlanesAABB(planes, bounds)) {
						results.Add(obj);
					}
				}
			}
		}

		/// <summary>
		/// Gets the amount of objects in this spatial partition.
		/// </summary>
		/// <returns>The count.</returns>
		public int Count() {
			return allInstances.Count;
		}

		/// <summary>
		/// Checks if this spatial partition contains one of the objects.
		/// </summary>
		/// <returns><c>true</c>, if the object was contained, <c>false</c> otherwise.</returns>
		/// <param name="obj">The object to check for.</param>
		public bool Contains(T obj) {
			return allInstances.ContainsKey(obj);
		}
	}
}

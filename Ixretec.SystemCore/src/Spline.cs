/*
 * Holds an ordered list of pooled nodes and evaluates a cubic Hermite curve through them for
 * position, tangent, scale and color. The curve can be read by raw percentage or by a percentage
 * remapped so equal steps cover equal arc length. Node tangents, total length and the arc-length
 * remapping curve are computed lazily and cached. Each has a dirty flag that is set by any edit
 * through `MarkDirty`. Reads call the matching `UpdateDirty*` method first, so the cache is always
 * rebuilt before use. Splines and their nodes come from static pools and go back to them on
 * `Clear`.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Ixretec.SystemCore {
	public class Spline {
		/// <summary>
		/// Built with a factory and a callback that calls `Clear`, so a pooled spline carries no
		/// nodes or cached curve from its last use.
		/// </summary>
		public static SimplePool<Spline> Pool { get; } = new SimplePool<Spline>(() => new Spline(), null, x => x.Clear());
		
		private static SimplePool<SplineNode> nodePool = new SimplePool<SplineNode>(() => new SplineNode(), null, null);
		
		/// <summary>
		/// Five weights for integrating tangent magnitude over a segment. They sum to about 2,
		/// which is why `CalculateSplineSegmentLength` halves its sum.
		/// </summary>
		private static readonly float[] cSEGMENT_LENGTH_COEFFICIENTS = new float[] {
			0.236927f,
			0.478629f,
			0.568889f,
			0.478629f,
			0.236927f,
		};
		
		/// <summary>
		/// Sample positions in (0, 1), symmetric around 0.5, paired index by index with the weights
		/// above.
		/// </summary>
		private static readonly float[] cSEGMENT_LENGTH_SAMPLES = new float[] {
			0.046909988f,
			0.23076549f,
			0.5f,
			0.76923454f,
			0.95309f,
		};
		
		private List<SplineNode> nodes = new List<SplineNode>();
		
		private float automaticTangentScale = 1;
		
		private bool automaticTangents = true;
		
		private bool shouldLoop = false;
		
		private bool needsUpdatedTangents = true;
		
		private bool needsUpdatedLength = true;
		
		private bool needsUpdatedUniformCurve = true;
		
		/// <summary>
		/// Valid only while `needsUpdatedLength` is false.
		/// </summary>
		private float cachedSplineLength;
		
		/// <summary>
		/// Maps fraction of arc length to raw percentage. It stays null until a uniform-length
		/// evaluation needs it, and `MarkDirty` returns it to the pool.
		/// </summary>
		private UniformCurve cachedLengthToPercentage;
		
		public float AutomaticTangentScale {
			get { return this.automaticTangentScale; }
			set {
				// The floor keeps the scale strictly positive.
				this.automaticTangentScale = Mathf.Max(value, 0.00001f);
				this.MarkDirty();
			}
		}
		
		public bool AutomaticTangents {
			get { return this.automaticTangents; }
			set {
				this.automaticTangents = value;
				this.MarkDirty();
			}
		}
		
		public bool ShouldLoop {
			get { return this.shouldLoop; }
			set {
				this.shouldLoop = value;
				this.MarkDirty();
			}
		}
		
		public Spline() {
		}
		
		/// <summary>
		/// Returns every node to the node pool before emptying the list, then restores default
		/// settings. A cleared spline is indistinguishable from a new one.
		/// </summary>
		public void Clear() {
			foreach (SplineNode node in this.nodes) {
				SplineNode internalNode = node;
				nodePool.Release(ref internalNode);
			}
			this.nodes.Clear();
			this.automaticTangentScale = 1;
			this.automaticTangents = true;
			this.shouldLoop = false;
			UniformCurve.Pool.Release(ref this.cachedLengthToPercentage);
			this.MarkDirty();
		}
		
		/// <summary>
		/// Every edit funnels through here. The cached curve is released rather than kept, and
		/// `UpdateDirtyUniformCurve` acquires a fresh one on demand.
		/// </summary>
		public void MarkDirty() {
			this.needsUpdatedTangents = true;
			this.needsUpdatedLength = true;
			this.needsUpdatedUniformCurve = true;
			UniformCurve.Pool.Release(ref this.cachedLengthToPercentage);
		}
		
		public void EnsureCapacity(int capacity) {
			ListUtilities.EnsureCapacity(this.nodes, capacity);
		}
		
		/// <summary>
		/// Needs automatic tangents because the forward placeholders are overwritten only when
		/// tangents are recomputed automatically.
		/// </summary>
		public void AddNode(Vector3 position) {
			IxretecAssert.IsTrue(this.AutomaticTangents);
			this.AddNode(position, Vector3.forward, Vector3.forward, Vector3.one, Vector4.one);
		}
		
		public void AddNode(Vector3 position, Vector3 tangent) {
			this.AddNode(position, tangent, tangent, Vector3.one, Vector4.one);
		}
		
		public void AddNode(Vector3 position, Vector3 leftTangent, Vector3 rightTangent, Vector3 scale, Vector4 color) {
			SplineNode internalNode = nodePool.Acquire().Set(
				position: position,
				leftTangent: leftTangent,
				rightTangent: rightTangent,
				scale: scale,
				scaleTangent: Vector3.zero,
				color: color,
				colorTangent: Vector4.zero
			);
			this.nodes.Add(internalNode);
			this.MarkDirty();
		}
		
		/// <summary>
		/// Converts a Hermite tangent to the matching Bezier control point, one third of the
		/// tangent away. For example, position (0,0,0) with left tangent (3,0,0) gives (-1,0,0),
		/// and `CalculateLeftTangent` turns that back into (3,0,0).
		/// </summary>
		public static Vector3 CalculateLeftControlPoint(Vector3 position, Vector3 leftTangent) {
			return position - leftTangent * (1.0f / 3.0f);
		}
		
		public static Vector4 CalculateLeftControlPoint(Vector4 position, Vector4 leftTangent) {
			return position - leftTangent * (1.0f / 3.0f);
		}
		
		public static Vector3 CalculateRightControlPoint(Vector3 position, Vector3 rightTangent) {
			return position + rightTangent * (1.0f / 3.0f);
		}
		
		public static Vector4 CalculateRightControlPoint(Vector4 position, Vector4 rightTangent) {
			return position + rightTangent * (1.0f / 3.0f);
		}
		
		public static Vector3 CalculateLeftTangent(Vector3 position, Vector3 leftControlPoint) {
			return (position - leftControlPoint) * 3.0f;
		}
		
		public static Vector4 CalculateLeftTangent(Vector4 position, Vector4 leftControlPoint) {
			return (position - leftControlPoint) * 3.0f;
		}
		
		public static Vector3 CalculateRightTangent(Vector3 position, Vector3 rightControlPoint) {
			return (rightControlPoint - position) * 3.0f;
		}
		
		public static Vector4 CalculateRightTangent(Vector4 position, Vector4 rightControlPoint) {
			return (rightControlPoint - position) * 3.0f;
		}
		
		/// <summary>
		/// Half the chord between the neighbours; the center position does not enter the result.
		/// </summary>
		public static Vector3 CalculateAutomaticTangent(Vector3 leftPosition, Vector3 centerPosition, Vector3 rightPosition) {
			return (rightPosition - leftPosition) * 0.5f;
		}
		
		public int GetNodeCount() {
			return this.nodes.Count;
		}
		
		public Vector3 GetNodePosition(int index) {
			return this.GetNode(index).position;
		}
		
		public Vector3 GetLeftTangent(int index) {
			this.UpdateDirtyTangents();
			return this.GetNode(index).leftTangent;
		}
		
		public Vector3 GetRightTangent(int index) {
			this.UpdateDirtyTangents();
			return this.GetNode(index).rightTangent;
		}
		
		public Vector3 GetScale(int index) {
			return this.GetNode(index).scale;
		}
		
		public Vector4 GetColor(int index) {
			return this.GetNode(index).color;
		}
		
		/// <summary>
		/// Returns null for an empty spline. An out-of-range index is wrapped with `WrapInt` when
		/// looping and clamped otherwise, so with 4 nodes index -1 reads node 0 and index 4 reads
		/// node 3. Clamping makes an end node its own neighbour, so tangents there use only one
		/// side.
		/// </summary>
		private SplineNode GetNode(int index) {
			if (this.nodes.Count == 0) {
				return null;
			} else if (MathUtilities.InRange(index, 0, this.nodes.Count - 1)) {
				return this.nodes[index];
			} else if (this.shouldLoop) {
				index = MathUtilities.WrapInt(index, this.nodes.Count);
				return this.nodes[index];
			} else {
				index = Mathf.Clamp(index, 0, this.nodes.Count - 1);
				return this.nodes[index];
			}
		}
		
		/// <summary>
		/// The flag is cleared first, and every computed value is read back through the node
		/// fields. Scale and color tangents are half the difference of the neighbours. Position
		/// tangents are recomputed only in automatic mode; otherwise the caller's tangents are
		/// kept.
		/// </summary>
		private void UpdateDirtyTangents() {
			if (this.needsUpdatedTangents) {
				this.needsUpdatedTangents = false;
				using (var scope = new UnityProfileScope("Spline.UpdateDirtyTangents")) {
					for (int i = 0; i < this.nodes.Count; ++i) {
						SplineNode previous = this.GetNode(i - 1);
						SplineNode current = this.GetNode(i);
						SplineNode next = this.GetNode(i + 1);
						current.scaleTangent = (next.scale - previous.scale) * 0.5f;
						current.colorTangent = (next.color - previous.color) * 0.5f;
						{
							// Shrinks the color tangent so its Bezier control points lie in [0,
							// 1]. The right-side clamp starts from the tangent the left-side clamp
							// produced. For example, color 0.9 with tangent 0.6 gives a right
							// control point of 1.1, which is clamped to 1.0, giving tangent 0.3.
							Vector4 leftControlPoint = CalculateLeftControlPoint(current.color, current.colorTangent);
							leftControlPoint = MathUtilities.Clamp01(leftControlPoint);
							current.colorTangent = CalculateLeftTangent(current.color, leftControlPoint);
						}
						{
							Vector4 rightControlPoint = CalculateRightControlPoint(current.color, current.colorTangent);
							rightControlPoint = MathUtilities.Clamp01(rightControlPoint);
							current.colorTangent = CalculateRightTangent(current.color, rightControlPoint);
						}
						if (this.automaticTangents) {
							// With a single non-looping node, both neighbours are the node itself,
							// so this yields zero and the check below replaces it.
							current.leftTangent = current.rightTangent = (next.position - previous.position) * 0.5f * this.automaticTangentScale;
						}
						// no tangents cause errors when normalized, so enforce non-zero tangents
						if (current.leftTangent == Vector3.zero) {
							current.leftTangent = Vector3.forward;
						}
						if (current.rightTangent == Vector3.zero) {
							current.rightTangent = Vector3.forward;
						}
					}
				}
			}
		}
		
		private void UpdateDirtyLength() {
			if (this.needsUpdatedLength) {
				this.needsUpdatedLength = false;
				// Length is integrated from tangents, so those must be current first.
				this.UpdateDirtyTangents();
				using (var scope = new UnityProfileScope("Spline.UpdateDirtyLength")) {
					this.cachedSplineLength = this.CalculateSplineLength();
				}
			}
		}
		
		private void UpdateDirtyUniformCurve() {
			if (this.needsUpdatedUniformCurve) {
				this.needsUpdatedUniformCurve = false;
				// The remapping samples positions, which depend on the tangents.
				this.UpdateDirtyTangents();
				using (var scope = new UnityProfileScope("Spline.UpdateDirtyUniformCurve")) {
					if (this.cachedLengthToPercentage == null) {
						this.cachedLengthToPercentage = UniformCurve.Pool.Acquire();
					}
					this.CalculateLengthToPercentage(this.cachedLengthToPercentage);
				}
			}
		}
		
		public int GetNumNodeSegments() {
			// Looping adds a closing segment from the last node back to the first, which `GetNode`
			// reaches by wrapping. An empty non-looping spline yields -1.
			return this.shouldLoop ? this.nodes.Count : this.nodes.Count - 1;
		}
		
		/// <summary>
		/// Splits a percentage into a segment index and a fraction within it. With 4 nodes not
		/// looping there are 3 segments. Percentage 0.5 becomes 1.5, which is segment 1 with
		/// remainder 0.5. Percentage 1 becomes 3, which the `Min` turns into segment 2 with
		/// remainder 1, so the end stays inside the last segment.
		/// </summary>
		public SplineSegment CalculateSegment(float percentage, bool uniformLength) {
			if (uniformLength) {
				this.UpdateDirtyUniformCurve();
			}
			percentage = this.shouldLoop ? Mathf.Repeat(percentage, 1) : Mathf.Clamp01(percentage);
			percentage = uniformLength ? this.cachedLengthToPercentage.Evaluate(percentage) : percentage;
			int segmentCount = this.GetNumNodeSegments();
			percentage *= segmentCount;
			int segment = Mathf.Min((int) percentage, segmentCount - 1);
			float remainder = (percentage - segment);
			return new SplineSegment(segment, remainder);
		}
		
		public Vector3 EvaluatePosition(float percentage, bool uniformLength) {
			Evaluate(
				percentage: percentage,
				uniformLength: uniformLength,
				relaxOrientation: 0.0f,
				position: out Vector3 position,
				tangent: out Vector3 tangent,
				scale: out Vector3 scale,
				color: out Vector4 color
			);
			return position;
		}
		
		public Vector3 EvaluateTangent(float percentage, bool uniformLength) {
			Evaluate(
				percentage: percentage,
				uniformLength: uniformLength,
				relaxOrientation: 0.0f,
				position: out Vector3 position,
				tangent: out Vector3 tangent,
				scale: out Vector3 scale,
				color: out Vector4 color
			);
			return tangent;
		}
		
		/// <summary>
		/// The outputs keep their defaults when there are no nodes.
		/// </summary>
		public void Evaluate(float percentage, bool uniformLength, float relaxOrientation, out Vector3 position, out Vector3 tangent, out Vector3 scale, out Vector4 color) {
			position = Vector3.zero;
			tangent = Vector3.forward;
			scale = Vector3.one;
			color = Vector4.one;
			if (this.nodes.Count > 0) {
				this.UpdateDirtyTangents();
				SplineSegment segment = this.CalculateSegment(percentage, uniformLength: uniformLength);
				this.EvaluateSegmentPosition(segment.segment, segment.remainder, out position, out scale, out color);
				if (MathUtilities.EpsilonEquals(relaxOrientation, 0.0f, 0.000001f)) { // optimization
					this.EvaluateSegmentTangent(segment.segment, segment.remainder, out tangent);
				} else { // blend between points to get smooth tangent transition, does mean extra evaluations
					// `relaxOrientation` is measured in segments. For example, relax 0.5 at
					// segment 1, remainder 0.1 averages the tangents at 0.85 (segment 0) and 1.35
					// (segment 1).
					float distance = segment.segment + segment.remainder;
					float min = distance - relaxOrientation * 0.5f;
					float max = distance + relaxOrientation * 0.5f;
					this.EvaluateSegmentTangent(Mathf.FloorToInt(min), MathUtilities.Frac(min), out Vector3 tangent0);
					this.EvaluateSegmentTangent(Mathf.FloorToInt(max), MathUtilities.Frac(max), out Vector3 tangent1);
					tangent = (tangent0 + tangent1) * 0.5f;
				}
			}
		}
		
		/// <summary>
		/// Standard cubic Hermite basis. At t = 0 only h0 is 1, giving p0; at t = 1 only h2 is 1,
		/// giving p1. The outgoing tangent of the first node and the incoming tangent of the second
		/// node shape the segment. Scale and color use the same weights with their own tangents.
		/// </summary>
		private void EvaluateSegmentPosition(int segment, float remainder, out Vector3 position, out Vector3 scale, out Vector4 color) {
			SplineNode node0 = this.GetNode(segment);
			SplineNode node1 = this.GetNode(segment + 1);
			float t = remainder;
			float tt = t * t;
			float ttt = tt * t;
			float h0 = 2 * ttt - 3 * tt    + 1;
			float h1 =     ttt - 2 * tt + t;
			float h2 =-2 * ttt + 3 * tt;
			float h3 =     ttt    -     tt;
			Vector3 p0 = node0.position;
			Vector3 p1 = node1.position;
			Vector3 m0 = node0.rightTangent;
			Vector3 m1 = node1.leftTangent;
			position = (p0 * h0) + (m0 * h1) + (p1 * h2) + (m1 * h3);
			Vector3 s0 = node0.scale;
			Vector3 s1 = node1.scale;
			Vector3 ms0 = node0.scaleTangent;
			Vector3 ms1 = node1.scaleTangent;
			scale = (s0 * h0) + (ms0 * h1) + (s1 * h2) + (ms1 * h3);
			Vector4 c0 = node0.color;
			Vector4 c1 = node1.color;
			Vector4 mc0 = node0.colorTangent;
			Vector4 mc1 = node1.colorTangent;
			color = (c0 * h0) + (mc0 * h1) + (c1 * h2) + (mc1 * h3); // cannot clamp to [0..1]
		}
		
		/// <summary>
		/// Worked check: at t = 0 only h1 is 1, so the result is m0. At t = 1, h0, h1 and h2 are 0
		/// and h3 is 1, so the result is m1.
		/// </summary>
		private void EvaluateSegmentTangent(int segment, float remainder, out Vector3 tangent) {
			SplineNode node0 = this.GetNode(segment);
			SplineNode node1 = this.GetNode(segment + 1);
			Vector3 p0 = node0.position;
			Vector3 p1 = node1.position;
			Vector3 m0 = node0.rightTangent;
			Vector3 m1 = node1.leftTangent;
			float t = remainder;
			float tt = t * t;
			// derived via differentiation of cubic hermite equation
			float h0 = 6 * tt - 6 * t;
			float h1 = 3 * tt - 4 * t + 1;
			float h2 =-6 * tt + 6 * t;
			float h3 = 3 * tt - 2 * t;
			tangent = (p0 * h0) + (m0 * h1) + (p1 * h2) + (m1 * h3);
		}
		
		public float GetSplineLength() {
			this.UpdateDirtyLength();
			return this.cachedSplineLength;
		}
		
		/// <summary>
		/// Sums 10000 straight chords over the raw percentage range. It serves as a reference for
		/// the quadrature result.
		/// </summary>
		public float GetSplineLengthSlow() { // only use for testing
			this.UpdateDirtyTangents();
			using (var scope = new UnityProfileScope("Spline.GetSplineLengthSlow")) {
				int subdivs = 10000;
				float length = 0;
				for (int i = 0; i < subdivs; ++i) {
					float t0 = i / (float) subdivs;
					float t1 = (i + 1) / (float) subdivs;
					Vector3 p0 = this.EvaluatePosition(t0, uniformLength: false);
					Vector3 p1 = this.EvaluatePosition(t1, uniformLength: false);
					length += (p1 - p0).magnitude;
				}
				return length;
			}
		}
		
		/// <summary>
		/// The percentage is raw, not arc-length uniform. Whole segments before the split are
		/// added, then the partial one up to its remainder.
		/// </summary>
		public float GetSplineLengthPartial(float percentage) {
			this.UpdateDirtyTangents();
			SplineSegment splineSegmentDistance = this.CalculateSegment(percentage, uniformLength: false);
			float length = 0;
			for (int i = 0; i < splineSegmentDistance.segment; ++i) {
				length += this.CalculateSplineSegmentLength(i, 1);
			}
			length += this.CalculateSplineSegmentLength(splineSegmentDistance.segment, splineSegmentDistance.remainder);
			return length;
		}
		
		private float CalculateSplineLength() {
			int segmentCount = this.GetNumNodeSegments();
			float length = 0;
			for (int i = 0; i < segmentCount; ++i) {
				length += this.CalculateSplineSegmentLength(i, 1);
			}
			return length;
		}
		
		/// <summary>
		/// Integrates tangent magnitude from 0 to `remainder` by sampling at each sample position
		/// times `remainder`. If the speed is a constant v, the sum is about 2v, and multiplying by
		/// remainder/2 gives v·remainder as expected.
		/// </summary>
		private float CalculateSplineSegmentLength(int segment, float remainder) {
			if (this.nodes.Count == 0) {
				return 0;
			}
			this.UpdateDirtyTangents();
			float length = 0;
			Vector3 tangent;
			float[] SEGMENT_LENGTH_COEFFICIENTS = Spline.cSEGMENT_LENGTH_COEFFICIENTS;
			float[] SEGMENT_LENGTH_SAMPLES = Spline.cSEGMENT_LENGTH_SAMPLES;
			for (int i = 0; i < SEGMENT_LENGTH_COEFFICIENTS.Length; ++i) {
				this.EvaluateSegmentTangent(segment, SEGMENT_LENGTH_SAMPLES[i] * remainder, out tangent);
				length += tangent.magnitude * SEGMENT_LENGTH_COEFFICIENTS[i];
			}
			return length * remainder / 2;
		}
		
		/// <summary>
		/// Samples 8 chords per segment at evenly spaced raw percentages and records cumulative
		/// length at each point. It scales the lengths to end at 1, then inverts the curve at twice
		/// the resolution into `output`. For example, 3 segments give 24 chords and 25 points,
		/// inverted with 48. Positions are evaluated non-uniformly, so this does not depend on
		/// itself.
		/// </summary>
		private void CalculateLengthToPercentage(UniformCurve output) {
			IxretecAssert.IsNotNull(output);
			using (var scope = UniformCurve.Pool.AcquireScoped()) {
				UniformCurve curve = scope.Value;
				// RESULTS: works pretty well
				curve.Initialize(UniformCurveMode.LINEAR);
				int segmentCount = this.GetNumNodeSegments() * 8;
				curve.EnsureCapacity(segmentCount + 1);
				float length = 0;
				Vector3 p0 = this.EvaluatePosition(0, uniformLength: false);
				curve.AddPoint(0);
				for (int i = 0; i < segmentCount; ++i) {
					float t1 = (i + 1) / (float) segmentCount;
					Vector3 p1 = this.EvaluatePosition(t1, uniformLength: false);
					length += (p1 - p0).magnitude;
					p0 = p1;
					curve.AddPoint(length);
				}
				curve.ScalePoints(1.0f / length);
				curve.GetInverse(segmentCount * 2, output);
			}
		}
		
		/// <summary>
		/// Copies node values into freshly pooled nodes, so the two splines never share node
		/// objects. Copying onto itself is rejected because `Clear` would empty the source first.
		/// </summary>
		public void CopyTo(Spline output) {
			using (var scope = new UnityProfileScope("Spline.CopyTo")) {
				IxretecAssert.IsNotNull(output);
				IxretecAssert.IsTrue(this != output);
				output.Clear();
				output.EnsureCapacity(this.nodes.Count);
				foreach (var node in this.nodes) {
					SplineNode copyNode = nodePool.Acquire().Set(node);
					output.nodes.Add(copyNode);
				}
				output.automaticTangentScale = this.automaticTangentScale;
				output.automaticTangents = this.automaticTangents;
				output.shouldLoop = this.shouldLoop;
				output.MarkDirty();
			}
		}
		
		/// <summary>
		/// Compares settings, then nodes field by field. That includes stored tangents, read as
		/// they are without refreshing them first.
		/// </summary>
		public override bool Equals(object obj) {
			Spline rhs = obj as Spline;
			if (rhs == null) {
				return false;
			} else if (this.automaticTangentScale != rhs.automaticTangentScale) {
				return false;
			} else if (this.automaticTangents != rhs.automaticTangents) {
				return false;
			} else if (this.shouldLoop != rhs.shouldLoop) {
				return false;
			} else if (!ListUtilities.Equals(this.nodes, rhs.nodes)) {
				return false;
			}
			return true;
		}
		
		public override int GetHashCode() {
			int hashCode = ListUtilities.GetHashCode(this.nodes);
			hashCode ^= this.automaticTangents ? 1 : 0;
			hashCode ^= this.shouldLoop ? 2 : 0;
			hashCode ^= this.automaticTangentScale.GetHashCode();
			return hashCode;
		}
		
		public override string ToString() {
			return
				this.automaticTangents.ToString() + " " +
				this.automaticTangentScale.ToString() + " " +
				this.shouldLoop.ToString() + " " +
				ListUtilities.ToString(this.nodes);
		}
		
		/// <summary>
		/// A segment index plus the fraction within it, as produced by `CalculateSegment`.
		/// </summary>
		public struct SplineSegment {
			public int segment;
			
			public float remainder;
			
			public SplineSegment(int segment, float remainder) {
				this.segment = segment;
				this.remainder = remainder;
			}
		}
		
		/// <summary>
		/// The left tangent enters the node and the right tangent leaves it. Scale and color
		/// tangents are always overwritten when tangents are recomputed.
		/// </summary>
		private class SplineNode {
			public Vector3 position;
			
			public Vector3 scale;
			
			public Vector4 color;
			
			public Vector3 leftTangent;
			
			public Vector3 rightTangent;
			
			public Vector3 scaleTangent;
			
			public Vector4 colorTangent;
			
			public SplineNode() {}
			
			public SplineNode Set(SplineNode rhs) {
				this.Set(
					position: rhs.position,
					leftTangent: rhs.leftTangent,
					rightTangent: rhs.rightTangent,
					scale: rhs.scale,
					scaleTangent: rhs.scaleTangent,
					color: rhs.color,
					colorTangent: rhs.colorTangent
				);
				return this;
			}
			
			public SplineNode Set(Vector3 position, Vector3 leftTangent, Vector3 rightTangent, Vector3 scale, Vector3 scaleTangent, Vector4 color, Vector4 colorTangent) {
				this.position = position;
				this.leftTangent = leftTangent;
				this.rightTangent = rightTangent;
				this.scale = scale;
				this.scaleTangent = scaleTangent;
				this.color = color;
				this.colorTangent = colorTangent;
				return this;
			}
			
			public override bool Equals(object obj) {
				SplineNode rhs = obj as SplineNode;
				if (rhs == null ||
					this.position != rhs.position ||
					this.leftTangent != rhs.leftTangent ||
					this.rightTangent != rhs.rightTangent ||
					this.scale != rhs.scale ||
					this.scaleTangent != rhs.scaleTangent ||
					this.color != rhs.color ||
					this.colorTangent != rhs.colorTangent) {
					return false;
				}
				return true;
			}
			
			public override int GetHashCode() {
				return
					this.position.GetHashCode() ^
					this.leftTangent.GetHashCode() ^
					this.rightTangent.GetHashCode() ^
					this.scale.GetHashCode() ^
					this.scaleTangent.GetHashCode() ^
					this.color.GetHashCode() ^
					this.colorTangent.GetHashCode();
			}
			
			public override string ToString() {
				return "{" + this.position + ", " + this.leftTangent + ", " + this.rightTangent + ", " + this.scale + ", " + this.scaleTangent + ", " + this.color + ", " + this.colorTangent + "}";
			}
		}
	}
}

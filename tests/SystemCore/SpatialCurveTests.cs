/*
 * Tests for the SystemCore spatial and numeric types, each built from a few points with
 * hand-checked results. They check graph shortest paths and route ordering, plane culling in a
 * loose quadtree and a linear partition, sphere raycasts, spline and uniform-curve evaluation with
 * inverses, and weighted smoothing of floats, colours and vectors.
 */
using System.Collections.Generic;
using System.Linq;
using Ixretec.SystemCore;
using UnityEngine;
using Xunit;

namespace SystemCoreTests
{
    public class SpatialCurveTests
    {
        /// <summary>
        /// A unit cube centred at (x, 0, z), so each box reaches 0.5 either side of its centre.
        /// </summary>
        static Bounds Box(float x, float z) { return new Bounds(new Vector3(x, 0, z), Vector3.one); }

        [Fact]
        public void GraphFindsShortestPathsAndRoutes()
        {
            // Edges run both ways unless symmetric is false. From A, C costs 2 through B and 5
            // directly, so the shorter route wins.
            var graph = new Graph<string>();
            graph.AddEdge("A", "B", 1);
            graph.AddEdge("B", "C", 1);
            graph.AddEdge("A", "C", 5);
            graph.AddEdge("C", "D", 1, symmetric: false);
            var paths = graph.CalculateAllPaths();
            Assert.Equal(2, paths.GetPathDistance("A", "C"));
            Assert.Equal(new[] { "A", "B", "C", "D" }, paths.GetPath("A", "D"));
            // C to D was added one way only, so D cannot reach A.
            Assert.False(paths.IsConnected("D", "A"));

            // The route is reordered in place. Taken as given, 0,30,10,40,20 costs 30+20+30+20 =
            // 100, so passing the check needs a shorter order. Sorted order would cost 40.
            var stops = new List<float> { 0, 30, 10, 40, 20 };
            GraphUtilities.GetMinPathRoute(stops, (a, b) => Mathf.Abs(a - b));
            Assert.Equal(new float[] { 0, 10, 20, 30, 40 }, stops.OrderBy(x => x));
            float route = 0;
            for (int i = 1; i < stops.Count; i++) route += Mathf.Abs(stops[i] - stops[i - 1]);
            Assert.True(route < 100, "route " + string.Join(",", stops));
        }

        [Fact]
        public void SpatialPartitionsCullAgainstPlanesAlike()
        {
            // The first plane keeps x of 5 or more, and the second keeps z of 0 or more.
            var planes = new[] { new Plane(Vector3.right, new Vector3(5, 0, 0)), new Plane(Vector3.forward, Vector3.zero) };
            var tree = new LooseQuadTree<int>(4, 1.5f);
            var linear = new LinearSpatialPartition<int>();
            var expected = new List<int>();
            int id = 0;
            // x takes 11 values (-10 to 10 by 2) and z takes 6 (-10 to 10 by 4), giving 66 ids.
            // The id increments in the inner loop.
            for (int x = -10; x <= 10; x += 2)
                for (int z = -10; z <= 10; z += 4, id++)
                {
                    tree.Add(id, Box(x, z));
                    linear.Add(id, Box(x, z));
                    // A box counts if any part reaches both half-spaces. x+0.5 >= 5 leaves x = 6,
                    // 8 and 10, and z+0.5 >= 0 leaves z = 2, 6 and 10, so 9 boxes are expected.
                    if (x + 0.5f >= 5 && z + 0.5f >= 0) expected.Add(id);
                }
            // Removing one item from both structures checks that removal also drops it from
            // culling. The count then falls from 66 to 65.
            tree.Remove(expected[0]);
            linear.Remove(expected[0]);
            expected.RemoveAt(0);
            var fromTree = new List<int>();
            var fromLinear = new List<int>();
            tree.Cull(fromTree, planes);
            linear.Cull(fromLinear, planes);
            Assert.Equal(expected, fromTree.OrderBy(x => x));
            Assert.Equal(expected, fromLinear.OrderBy(x => x));
            Assert.Equal(id - 1, tree.Count());
        }

        [Fact]
        public void SphereRaycastHitsFrontOrFromInside()
        {
            // A sphere of radius 1 at z = 5. From the origin the ray enters at 4. From the centre
            // it reports the exit distance 1. Backward, or from x = 2, it misses.
            var sphere = new Sphere(new Vector3(0, 0, 5), 1);
            Assert.True(sphere.Raycast(new Ray(Vector3.zero, Vector3.forward), out float hit));
            Assert.Equal(4, hit, 4);
            Assert.True(sphere.Raycast(new Ray(new Vector3(0, 0, 5), Vector3.forward), out hit));
            Assert.Equal(1, hit, 4);
            Assert.False(sphere.Raycast(new Ray(Vector3.zero, Vector3.back), out hit));
            Assert.False(sphere.Raycast(new Ray(new Vector3(2, 0, 0), Vector3.forward), out hit));
        }

        [Fact]
        public void SplineAndCurvesEvaluateAlongTheirPoints()
        {
            var spline = new Spline();
            spline.AddNode(Vector3.zero);
            spline.AddNode(new Vector3(1, 0, 0));
            spline.AddNode(new Vector3(3, 0, 0));
            // Nodes at x = 0, 1 and 3 give length 3. Non-uniform evaluation at 0.5 lands on the
            // middle node at x = 1. Uniform evaluation lands halfway along the length, at 1.5.
            Assert.Equal(3, spline.GetSplineLength(), 2);
            Assert.Equal(1, spline.EvaluatePosition(0.5f, uniformLength: false).x, 3);
            Assert.Equal(1.5f, spline.EvaluatePosition(0.5f, uniformLength: true).x, 1);
            // A parameter past 1 ends at the last node, x = 3.
            Assert.Equal(3, spline.EvaluatePosition(1.25f, uniformLength: false).x, 3);
            spline.ShouldLoop = true;
            // With looping on, the three nodes form three segments, including the one that closes
            // back to the start.
            Assert.Equal(3, spline.GetNumNodeSegments());

            // The three points sit at t = 0, 0.5 and 1. Evaluate(0.75) is halfway between 0.25 and
            // 1, which is 0.625, and the inverse maps 0.625 back to 0.75.
            var curve = new UniformCurve(UniformCurveMode.LINEAR);
            foreach (var p in new[] { 0f, 0.25f, 1f }) curve.AddPoint(p);
            Assert.Equal(0.625f, curve.Evaluate(0.75f), 4);
            Assert.Equal(0.75f, curve.EvaluateInverse(0.625f, false), 4);
            // An out-of-range value with clamping on gives the end parameter, 1.
            Assert.Equal(1, curve.EvaluateInverse(9, true));
            var inverse = new UniformCurve();
            // The sampled inverse maps 0.25 to 0.5, because the curve gives 0.25 at t = 0.5.
            curve.GetInverse(4, inverse);
            Assert.Equal(0.5f, inverse.Evaluate(0.25f), 4);

            // Evenly spaced control points 0 to 3 make the Bezier linear: (0 + 3·1 + 3·2 + 3) / 8
            // = 1.5 at t = 0.5.
            var bezier = new UniformCurve(UniformCurveMode.CUBIC_BEZIER);
            foreach (var p in new[] { 0f, 1f, 2f, 3f }) bezier.AddPoint(p);
            Assert.Equal(1.5f, bezier.Evaluate(0.5f), 4);
            Assert.Equal(0.5f, bezier.EvaluateInverse(1.5f, false), 3);
        }

        [Fact]
        public void SmoothedValuesWeightRecentSamplesMost()
        {
            // Each older sample weighs 0.5 times the next. After 1 then 0, the value is (1·0.5 +
            // 0·1) / 1.5 = 1/3. The window keeps 2 samples, so after another 0 the 1 has dropped
            // out and the value is 0.
            var smoothed = new SmoothedFloat(0.5f, 2);
            smoothed.Add(1);
            Assert.Equal(1, smoothed.CurrentSmoothedValue);
            smoothed.Add(0);
            Assert.Equal(1 / 3f, smoothed.CurrentSmoothedValue, 5);
            Assert.Equal(1, smoothed.LastSmoothedValue);
            smoothed.Add(0);
            Assert.Equal(0, smoothed.CurrentSmoothedValue);

            // Black then white gives (0·0.5 + 1·1) / 1.5 = 2/3 in red. With factor 0, only the
            // latest sample counts.
            var color = new SmoothedColor(0.5f);
            color.Add(Color.black);
            color.Add(new Color(1, 1, 1, 1));
            Assert.Equal(2 / 3f, color.CurrentSmoothedValue.r, 5);
            var vector = new SmoothedVector3(0);
            vector.Add(Vector3.one);
            vector.Add(Vector3.zero);
            Assert.Equal(Vector3.zero, vector.CurrentSmoothedValue);
        }
    }
}

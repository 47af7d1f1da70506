/*
 * Stores a one-dimensional curve as a flat list of floats placed at uniform parameter spacing,
 * evaluated either as a polyline or as a chain of cubic Bezier segments that share end points.
 * Evaluate turns a 0–1 percentage into a segment index plus a local fraction. EvaluateInverse
 * scans segments forward for the percentage at which the curve reaches a value, keeping its
 * position in currentSearchSegment so that ascending queries can resume from there. GetInverse
 * fills another curve with an approximation of the inverse by sampling EvaluateInverse at evenly
 * spaced values from 0 to 1. Instances can be recycled through a shared pool that clears them on
 * release.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Ixretec.SystemCore
{
    /// <summary>
    /// Under NONE, Evaluate returns 0 for two or more points, GetNumSegments returns 0, and
    /// EvaluateInverse returns 1 for any value above the first point.
    /// </summary>
    public enum UniformCurveMode
    {
        NONE = -1,
        LINEAR,
        CUBIC_BEZIER,
    }

    public class UniformCurve
    {
        public UniformCurve()
        {
            Initialize(UniformCurveMode.NONE);
        }

        public UniformCurve(UniformCurveMode mode)
        {
            Initialize(mode);
        }

        // Pool stuff
        public static SimplePool<UniformCurve> Pool { get; } = new SimplePool<UniformCurve>(
            constructor:() => new UniformCurve(), 
            onRelease:x => x.Clear());

        public void Initialize(UniformCurveMode mode)
        {
            // Clear resets mode to NONE, so the new mode has to be assigned after it.
            Clear();
            this.mode = mode;
        }

        public void EnsureCapacity(int capacity)
        {
            ListUtilities.EnsureCapacity(points, capacity);
        }

        public void Clear()
        {
            points.Clear();
            mode = UniformCurveMode.NONE;
            // A pooled curve would otherwise resume an inverse search from a stale segment.
            currentSearchSegment = 0;
        }

        /// <summary>
        /// In LINEAR mode every point is a segment end; in CUBIC_BEZIER mode points go end,
        /// control, control, end, and so on, so 3n+1 points form n segments.
        /// </summary>
        public void AddPoint(float point)
        {
            points.Add(point);
        }

        public void ScalePoints(float scale)
        {
            // Both evaluation forms take weighted sums of points whose weights add up to 1, so
            // Evaluate's output scales by the same factor.
            for (int i = 0; i < points.Count; ++i)
                points[i] *= scale;
        }

        public int GetNumPoints()
        {
            return points.Count;
        }

        public float GetPoint(int index)
        {
            // Indices past either end read the first or last point, which pads a short final
            // Bezier segment; on an empty list the clamp yields -1, so callers need at least one
            // point.
            index = Mathf.Clamp(index, 0, points.Count - 1);
            return points[index];
        }

        public float Evaluate(float percentage)
        {
            // Zero points give 0 and one point gives that constant, before any segment arithmetic
            // that needs two points.
            if (points.Count == 0)
                return 0f;
            else if (points.Count == 1)
                return points[0];

            percentage = Mathf.Clamp01(percentage);
            int numSegments = GetNumSegments();

            // Get segment we are evaluating in
            percentage *= numSegments;
            // Example: LINEAR with 5 points has 4 segments, and 0.6 scales to 2.4, giving segment
            // 2 and remainder 0.4; at 1.0 the segment equals numSegments with remainder 0, and
            // clamped reads return the last point.
            int segment = Mathf.FloorToInt(percentage);

            float remainder = percentage - segment;

            return EvaluateSegment(segment, remainder);
        }

        /// <summary>
        /// Evaluates the inverse of this UniformCurve, which means that
        /// it returns the percentage p such that f(p) = x where f is this UniformCurve.
        ///
        /// This method assumes that we are evaluating increasing values of x (ie ascending order).
        ///
        /// The values of x are clamped into the range of the curve, so if you pass a value equal to or less than f(0) it will return 0,
        /// and if it greater than f(1) it will return 1.
        ///
        /// Setting <paramref name="startFromLastSearch"/> to true will cause the inverse search to start from where the last inverse evaluation left off.
        /// This is a performance optimization to make evaluations assuming ascending order less expensive. 
        /// </summary>
        public float EvaluateInverse(float value, bool startFromLastSearch)
        {
            // The cursor persists between calls, so only the first call of an ascending run should
            // pass false.
            if (!startFromLastSearch)
                currentSearchSegment = 0;

            if (points.Count == 0)
                return 0f;
            else if (value <= points[0])
                return 0f;

            int numSegments = GetNumSegments();
            // The first segment whose end reaches the value is taken, which relies on the curve
            // being non-decreasing.
            while (currentSearchSegment < numSegments)
            {
                float segmentEnd = GetSegmentEndPoint(currentSearchSegment);
                if (value <= segmentEnd)
                {
                    float remainder = EvaluateInverseSegment(currentSearchSegment, value);
                    // Example: LINEAR points 0, 2, 4, 6 and value 3 stop at segment 1 with
                    // remainder 0.5, giving (1 + 0.5) / 3 = 0.5.
                    return (currentSearchSegment + remainder) / numSegments;
                }
                ++currentSearchSegment;
            }

            // Value is greater than points[points.Count - 1]
            return 1f;
        }

        // returns the value at this percentage along "segment"
        float EvaluateSegment(int segment, float remainder)
        {
            // Any mode without a case, including NONE, falls through to 0.
            switch (mode)
            {
                case UniformCurveMode.LINEAR:
                    return EvaluateLinear(segment, remainder);
                case UniformCurveMode.CUBIC_BEZIER:
                    return EvaluateCubicBezier(segment, remainder);
            }

            return 0f;
        }

        float EvaluateLinear(int segment, float remainder)
        {
            return MathUtilities.LerpUnclamped(GetPoint(segment), GetPoint(segment + 1), remainder);
        }

        float EvaluateCubicBezier(int segment, float remainder)
        {
            float t = remainder;
            float t2 = t * t;
            float t3 = t2 * t;

            // These are the Bernstein weights (1-t)^3, 3t(1-t)^2, 3t^2(1-t) and t^3 expanded into
            // powers of t; they sum to 1, and at t = 0 only cp0 is non-zero.
            float cp0 = -t3 + 3.0f * t2 - 3.0f * t + 1.0f;
            float cp1 = 3.0f * t3 - 6.0f * t2 + 3.0f * t;
            float cp2 = -3.0f * t3 + 3.0f * t2;
            float cp3 = t3;

            // Segment k reads indices 3k to 3k+3, so neighbouring segments share an end point; for
            // example, segment 1 reads 3, 4, 5 and 6.
            float p0 = GetPoint(3 * segment + 0);
            float p1 = GetPoint(3 * segment + 1);
            float p2 = GetPoint(3 * segment + 2);
            float p3 = GetPoint(3 * segment + 3);

            return (p0 * cp0) + (p1 * cp1) + (p2 * cp2) + (p3 * cp3);
        }

        /// <summary>
        /// For Bezier mode this is the shared end point, not a control point, which is what
        /// EvaluateInverse compares against.
        /// </summary>
        float GetSegmentEndPoint(int segment)
        {
            switch (mode)
            {
                case UniformCurveMode.LINEAR:
                    return GetPoint(segment + 1);
                case UniformCurveMode.CUBIC_BEZIER:
                    return GetPoint(3 * segment + 3);
            }

            return 0f;
        }

        public int GetNumSegments()
        {
            switch (mode)
            {
                case UniformCurveMode.LINEAR:
                    return (points.Count - 1) / 1;
                case UniformCurveMode.CUBIC_BEZIER:
                    {
                        // Rounds up: 7 points give 2 segments, 8 give 3, and 2 give 1, with the
                        // missing points supplied by GetPoint clamping.
                        return (points.Count - 1 + 2) / 3;
                    }
            }

            return 0;
        }

        float EvaluateInverseSegment(int segment, float value)
        {
            if (mode == UniformCurveMode.LINEAR)
            {
                // Can directly compute linear inverse
                float segmentStart = GetPoint(segment);
                float segmentEnd = GetPoint(segment + 1);

                return MathUtilities.InverseLerpUnclamped(segmentStart, segmentEnd, value);
            }
            else
            {
                // Do an iterative secant search to find the inverse of this segment
                int numDesiredSearchIterations = 5;

                // Secant search over the local parameter: each step draws a line through the last
                // two (t, value) samples and moves to where that line meets the target value.
                float start = 0f;
                float end = 1f;
                float startValue = EvaluateSegment(segment, start);

                // Runs exactly five iterations with no convergence test; because the lerps are
                // unclamped, the estimate may land slightly outside 0 to 1.
                for (int i = 0; i < numDesiredSearchIterations; ++i)
                {
                    float endValue = EvaluateSegment(segment, end);
                    float desiredPercentage = MathUtilities.InverseLerpUnclamped(startValue, endValue, value);

                    float newCurrentPosition = MathUtilities.LerpUnclamped(start, end, desiredPercentage);
                    start = end;
                    end = newCurrentPosition;
                    startValue = endValue;
                }

                // The latest estimate is the local fraction, which EvaluateInverse adds to the
                // segment index.
                return end;
            }
        }

        public void GetInverse(int newSegments, UniformCurve output)
        {
            using (var scope = new UnityProfileScope(nameof(UniformCurve) + "." + nameof(GetInverse)))
            {
                IxretecAssert.IsNotNull(output);
                // Initialize clears output and copies this curve's mode, so output must be a
                // different instance from this one, or the points being sampled would be erased.
                output.Initialize(mode);

                if (mode == UniformCurveMode.LINEAR)
                {
                    output.EnsureCapacity(newSegments + 1);

                    // First point is always evaluated at 0
                    output.AddPoint(EvaluateInverse(0f, false));

                    // Set all other points
                    for (int i = 0; i < newSegments; ++i)
                    {
                        // Output point i+1 is the percentage at which this curve reaches value
                        // (i+1)/newSegments; for example, newSegments 4 samples values 0.25, 0.5,
                        // 0.75 and 1, and passing true resumes the search because these values
                        // ascend.
                        float percentage = ((float)i + 1) / newSegments;
                        output.AddPoint(EvaluateInverse(percentage, true));
                    }
                }
                else if (mode == UniformCurveMode.CUBIC_BEZIER)
                {
                    // Three points per output segment plus the shared first point.
                    output.EnsureCapacity((newSegments * 3) + 1);

                    // Very first point will be evaluated at 0
                    output.AddPoint(EvaluateInverse(0f, false));

                    float p0 = 0;
                    for (int i = 0; i < newSegments; ++i)
                    {
                        // Samples at thirds of each output segment so that a Bezier can be fitted
                        // through four known values.
                        float percentageP1 = (i + 0.33333334f) / newSegments;
                        float percentageP2 = (i + 0.6666667f) / newSegments;
                        float percentageP3 = (i + 1.000000f) / newSegments;

                        // Evaluate each control point
                        float v_p0 = p0;
                        float v_p1 = EvaluateInverse(percentageP1, true);
                        float v_p2 = EvaluateInverse(percentageP2, true);
                        float v_p3 = EvaluateInverse(percentageP3, true);

                        // Replaces the two inner samples with control points so that the output
                        // segment passes through all four samples at t = 0, 1/3, 2/3 and 1.
                        GetCubicBezierControlPoints(v_p0, ref v_p1, ref v_p2, v_p3);
                        
                        output.AddPoint(v_p1);
                        output.AddPoint(v_p2);
                        output.AddPoint(v_p3);

                        // The end sample becomes the start of the next segment.
                        p0 = v_p3;
                    }
                }
                else
                {
                    AssertUtilities.Unimplemented();
                }
            }
        }

        public static void GetCubicBezierControlPoints(float p0, ref float p1, ref float p2, float p3)
        {
            // Solves B(1/3) = p1 and B(2/3) = p2 for the control points; for example, samples 0,
            // 1, 2, 3 give controls 1 and 2, a straight line.
            float p1Candidate = (-5 * p0 + 18 * p1 - 9 * p2 + 2 * p3) / 6f;
            float p2Candidate = ( 2 * p0 - 9 * p1 + 18 * p2 - 5 * p3) / 6f;

            p1 = p1Candidate;
            p2 = p2Candidate;
        }

        /// <summary>
        /// Layout depends on mode, as described at AddPoint.
        /// </summary>
        private List<float> points = new List<float>();
        private UniformCurveMode mode = UniformCurveMode.NONE;
        /// <summary>
        /// Segment where EvaluateInverse last stopped; reset by Clear and by any call that passes
        /// false.
        /// </summary>
        private int currentSearchSegment = 0;
    }
}

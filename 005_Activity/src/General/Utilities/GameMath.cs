/*
 * Stateless geometry and statistics helpers: segment projection, projected angles, linear range
 * remapping, scaling pairs or boxes about their midpoint, box overlap, averages, medians and
 * deviations, and rotation about a pivot. The vector overloads apply the float versions per axis,
 * and the two ScaleRange wrappers only fix the clamp flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using General.UnityUtilities;
using UnityEngine;

namespace General.Utilities {
    public static class GameMath {
        public delegate float RemapDelegate(float value, float min, float max, bool clamp);


        /// <summary>
        /// Projects point onto the segment from A to B. Example: A=(0,0,0), B=(2,0,0),
        /// point=(1,1,0) gives projScale 2, doubleMag 4, factor 0.5, result (1,0,0).
        /// </summary>
        public static Vector3 GetClosestPointOnLineSegment(Vector3 point, Vector3 linePtA, Vector3 linePtB)
        {
            Vector3 AB = linePtB - linePtA;
            float projScale = Vector3.Dot(point - linePtA, AB);
            float doubleMag = Vector3.Dot(AB, AB);
            // When the two ends coincide there is no direction, so A is returned instead of
            // dividing by zero.
            if (Mathf.Approximately(doubleMag, 0.0f)) return linePtA;
            // Clamping to 0..1 keeps the result on the segment, so points past B map to B.
            float dist = Mathf.Clamp01(projScale / doubleMag);
            return linePtA + (dist * AB);
        }

        public static float DistancePointToLineSegment(Vector3 point, Vector3 linePtA, Vector3 linePtB)
        {
            Vector3 closestPt = GetClosestPointOnLineSegment(point, linePtA, linePtB);
            return Vector3.Distance(point, closestPt);
        }

        /// <summary>
        /// Flattens both vectors onto the plane and measures the angle between them, giving 0 to
        /// 180 without the flag. With the flag, when to lies on the far side of
        /// largeAnglePlaneNormal, angles over 90 become 360 minus the angle and smaller ones are
        /// negated: 120 gives 240, and 30 gives -30.
        /// </summary>
        public static float GetProjectedAngleDeg(Vector3 to, Vector3 from, Vector3 projectionPlaneNormal, bool allowLessThan0AndGreaterThan180,Vector3 largeAnglePlaneNormal)
        {
            var from2D = Vector3.ProjectOnPlane(from, projectionPlaneNormal);
            var to2D = Vector3.ProjectOnPlane(to, projectionPlaneNormal);

            var angle = Vector3.Angle(from2D, to2D);
            
            if (allowLessThan0AndGreaterThan180 && Vector3.Angle(largeAnglePlaneNormal, to2D) > 90)
            {
                angle = angle > 90f ? 360 - angle : -angle;
            }

            return angle;
        }

        [Obsolete]
        public static Vector3 ProjectVectorOnPlane(Vector3 vector, Vector3 planeNormal)
        {
            return vector - (planeNormal * Vector3.Dot(vector, planeNormal));
        }

        /// <summary>
        /// Maps the value linearly from the old range to the new one, and the ends may come in
        /// either order. For example, 5 in 0..10 mapped to 0..100 gives 50, while 15 gives 150
        /// unclamped and 100 clamped.
        /// </summary>
        public static float ScaleRange(float value, float oldScaleVal1, float oldScaleVal2, float newScaleVal1,
            float newScaleVal2, bool clampRange)
        {
            if (clampRange)
            {
                var clampMin = Mathf.Min(oldScaleVal1, oldScaleVal2);
                var clampMax = Mathf.Max(oldScaleVal1, oldScaleVal2);

                value = Mathf.Clamp(value, clampMin, clampMax);
            }

            var num3 = oldScaleVal2 - oldScaleVal1;
            var num4 = newScaleVal2 - newScaleVal1;

            // An old range of zero length returns the input unchanged, after any clamping.
            if (Mathf.Approximately(num3, 0.0f)) return value;
            return ((((value - oldScaleVal1) * num4) / num3) + newScaleVal1);
        }

        public static Vector2 ScaleRange(Vector2 value, Vector2 oldScaleVal1, Vector2 oldScaleVal2,
            Vector2 newScaleVal1, Vector2 newScaleVal2, bool clampRange)
        {
            return new Vector2(
                ScaleRange(value.x, oldScaleVal1.x, oldScaleVal2.x, newScaleVal1.x, newScaleVal2.x, clampRange),
                ScaleRange(value.y, oldScaleVal1.y, oldScaleVal2.y, newScaleVal1.y, newScaleVal2.y, clampRange));
        }

        public static Vector3 ScaleRange(Vector3 value, Vector3 oldScaleVal1, Vector3 oldScaleVal2,
            Vector3 newScaleVal1, Vector3 newScaleVal2, bool clampRange)
        {
            return new Vector3(
                ScaleRange(value.x, oldScaleVal1.x, oldScaleVal2.x, newScaleVal1.x, newScaleVal2.x, clampRange),
                ScaleRange(value.y, oldScaleVal1.y, oldScaleVal2.y, newScaleVal1.y, newScaleVal2.y, clampRange),
                ScaleRange(value.z, oldScaleVal1.z, oldScaleVal2.z, newScaleVal1.z, newScaleVal2.z, clampRange));
        }

        public static float ScaleRange(float value, float oldScaleVal1, float oldScaleVal2, float newScaleVal1,
            float newScaleVal2)
        {
            return ScaleRange(value, oldScaleVal1, oldScaleVal2, newScaleVal1, newScaleVal2, false);
        }

        public static float ScaleRangeWithLimiter(float value, float oldScaleVal1, float oldScaleVal2,
            float newScaleVal1, float newScaleVal2)
        {
            return ScaleRange(value, oldScaleVal1, oldScaleVal2, newScaleVal1, newScaleVal2, true);
        }

        /// <summary>
        /// Moves the point away from or toward fixedPt by the factor: fixed 2, point 5 and factor 2
        /// give 8.
        /// </summary>
        public static float ScaleSingleSided(float fixedPt, float toScalePt, float scaleFactor)
        {
            float delta = toScalePt - fixedPt;
            return fixedPt + (delta * scaleFactor);
        }

        /// <summary>
        /// Spreads or shrinks the pair about its midpoint. With val1 0, val2 4 and factor 2, the
        /// midpoint is 2 and delta is 4, which gives -2 and 6.
        /// </summary>
        public static void Scale(ref float val1, ref float val2, float scaleFactor)
        {
            float midpt = (val1 + val2) / 2;
            float delta = Math.Abs(val2 - midpt) * scaleFactor;

            val1 = val1 > val2 ? midpt + delta : midpt - delta;
            val2 = val1 > val2 ? midpt - delta : midpt + delta;
        }

        public static void Scale(ref Vector3 val1, ref Vector3 val2, Vector3 scaleFactor)
        {
            Scale(ref val1.x, ref val2.x, scaleFactor.x);
            Scale(ref val1.y, ref val2.y, scaleFactor.y);
            Scale(ref val1.z, ref val2.z, scaleFactor.z);
        }

        /// <summary>
        /// Scales the box about its own center per axis: an axis from 0 to 2 with factor 2 becomes
        /// -1 to 3.
        /// </summary>
        public static Bounds Scale(Bounds boxToScale, Vector3 scaleFactor)
        {
            var min = boxToScale.min;
            var max = boxToScale.max;
            Scale(ref min, ref max, scaleFactor);

            var center = (max + min) / 2;
            var size = max - min;

            return new Bounds(center, size);
        }


        /// <summary>
        /// Returns the overlap of two boxes. A default zero-size box at the origin comes back when
        /// either box has zero size or the boxes fail to overlap on any axis.
        /// </summary>
        public static Bounds Intersection(Bounds b1, Bounds b2)
        {
            if (b1.size == Vector3.zero || b2.size == Vector3.zero) return new Bounds();

            // Here max holds the larger of the two minimum corners and min the smaller of the
            // maximum corners, so they are the overlap's low and high corners. Faces that only
            // touch still count as an overlap.
            var max = Vector3.Max(b1.min, b2.min);
            var min = Vector3.Min(b1.max, b2.max);

            if (max.x <= min.x && max.y <= min.y && max.z <= min.z)
            {
                return UnityHelper.CreateBounds(max, min);
            }

            return new Bounds();
        }

        /// <summary>
        /// percent is measured per axis in half-extents from the center: -1 is the min face, 0 the
        /// center and 1 the max face; values beyond that range land outside the box.
        /// </summary>
        public static Vector3 GetPositionFromBounds(Bounds bounds, Vector3 percent)
        {
            var x = bounds.center.x + percent.x * bounds.extents.x;
            var y = bounds.center.y + percent.y * bounds.extents.y;
            var z = bounds.center.z + percent.z * bounds.extents.z;
            return new Vector3(x, y, z);
        }

        /// <summary>
        /// With no arguments this divides zero by zero and returns NaN.
        /// </summary>
        public static float MeanAvg(params float[] values)
        {
            float avg = 0;
            foreach (float val in values)
            {
                avg += val;
            }

            return avg / values.Length;
        }


        /// <summary>
        /// Each axis gets its own median, so the result need not be one of the input points.
        /// </summary>
        public static Vector3 Median(List<Vector3> values)
        {
            List<float> xList = new List<float>();
            List<float> yList = new List<float>();
            List<float> zList = new List<float>();

            foreach (var val in values)
            {
                xList.Add(val.x);
                yList.Add(val.y);
                zList.Add(val.z);
            }

            return new Vector3(Median(xList), Median(yList), Median(zList));
        }

        public static float Median(List<float> values)
        {
            int valCount = values.Count;
            int middle = values.Count / 2;
            // OrderBy sorts a copy and leaves the caller's list as it was. For 3, 1, 2, 4 the
            // sorted list is 1, 2, 3, 4 and middle is 2, so the even count gives (3 + 2) / 2 =
            // 2.5. An empty list throws at ElementAt.
            var valsOrdered = values.OrderBy(n => n).ToList();
            if (valCount % 2 == 0)
            {
                return (valsOrdered.ElementAt(middle) + valsOrdered.ElementAt(middle - 1)) / 2f;
            }

            return valsOrdered.ElementAt(middle);
        }


        /// <summary>
        /// angles are Euler degrees applied about the pivot, so the point keeps its distance from
        /// the pivot.
        /// </summary>
        public static Vector3 RotatePointAroundPivot(Vector3 point, Vector3 pivot, Vector3 angles)
        {
            Vector3 dir = point - pivot; // get point direction relative to pivot
            dir = Quaternion.Euler(angles) * dir; // rotate it
            point = dir + pivot; // calculate rotated point

            return point;
        }

        /// <summary>
        /// angles.x and angles.y become the X and Y Euler angles with Z at 0, and the z of the
        /// rotated point is dropped.
        /// </summary>
        public static Vector2 RotatePointAroundPivot(Vector2 point, Vector2 pivot, Vector2 angles)
        {
            Vector3 rotatedPoint = RotatePointAroundPivot(new Vector3(point.x, point.y, 0), new Vector3(pivot.x, pivot.y, 0),
                new Vector3(angles.x, angles.y, 0));
            return new Vector2(rotatedPoint.x, rotatedPoint.y);
        }


        /// <summary>
        /// Gives the difference relative to the mean of the two values, in percent: 10 and 20
        /// differ by 10 over a mean of 15, which is about 66.7.
        /// </summary>
        public static float PercentageDifference(float val1, float val2)
        {
            float diff = val1 - val2;
            float avg = (val1 + val2) / 2;
            return 100 * Mathf.Abs(diff / avg);
        }

        /// <summary>
        /// Blends a sample into an average over count samples: avg 10, sample 20 and count 4 give
        /// 10 - 2.5 + 5 = 12.5. count must be at least 1.
        /// </summary>
        public static float RollingAverage(float avg, float sample, long count)
        {
            avg -= avg / count;
            avg += sample / count;
            return avg;
        }

        public static float StandardDeviation(List<float> dataList)
        {
            if (dataList.Count == 0) return 0;

            var average = dataList.Average();
            // Population deviation, computed as the mean of the squares minus the square of the
            // mean: for 2 and 4 that is 20 / 2 - 9 = 1, and its root is 1.
            return (float) Math.Sqrt(dataList.Sum(value => value * value) / dataList.Count - average * average);
        }

        public static float MeanAbsoluteDeviation(List<float> dataList)
        {
            if (dataList.Count == 0) return 0;

            var average = dataList.Average();
            // For 2 and 4 the mean is 3 and each value lies 1 away, which gives 1.
            return dataList.Sum(value => Mathf.Abs(value - average)) / dataList.Count;
        }

        public static Vector3 AverageVector(List<Vector3> dataList)
        {
            var sum = new Vector3();

            sum = dataList.Aggregate(sum, (current, v) => current + v);

            // An empty list divides by zero and gives NaN components.
            return sum / dataList.Count;
        }

        public static Vector3 GetAverageCollisionPoint(Collision coll)
        {
            Vector3 sumPos = Vector3.zero;
            // contacts builds an array of the contact points, and their sum is divided by
            // contactCount.
            foreach (ContactPoint cp in coll.contacts)
            {
                sumPos += cp.point;
            }

            return sumPos / coll.contactCount;
        }
    }
}

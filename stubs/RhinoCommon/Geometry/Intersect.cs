// Stand-in for RhinoCommon: curve/plane and curve/line intersections, found on the curve's own
// sample parameters and refined (exact for lines and polylines, to 1e-12 of the parameter otherwise).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Rhino.Geometry.Intersect
{
    /// <summary>
    /// An overlap event here keeps only the point where the overlap starts, and only PointA, PointB
    /// and ParameterA are stored; RhinoCommon's event also carries ParameterB, PointA2 and PointB2,
    /// and the OverlapA and OverlapB intervals.
    /// </summary>
    public class IntersectionEvent
    {
        public bool IsPoint => !IsOverlap;
        public bool IsOverlap { get; internal set; }
        public Point3d PointA { get; internal set; }
        public Point3d PointB { get; internal set; }
        public double ParameterA { get; internal set; }
    }

    public class CurveIntersections : IEnumerable<IntersectionEvent>
    {
        private readonly List<IntersectionEvent> _events;
        internal CurveIntersections(List<IntersectionEvent> events) { _events = events; }
        public int Count => _events.Count;
        public IntersectionEvent this[int index] => _events[index];
        public IEnumerator<IntersectionEvent> GetEnumerator() => _events.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static partial class Intersection
    {
        /// <summary>Crossings of the curve with the plane (overlaps where a whole sampled span lies in it); null when none.</summary>
        public static CurveIntersections CurvePlane(Curve curve, Plane plane, double tolerance)
        {
            if (curve == null || !plane.IsValid) return null;
            var ss = curve.SampleParameters();
            Func<double, double> f = s => plane.DistanceTo(curve.Evaluate(s));
            var events = new List<IntersectionEvent>();
            for (int i = 0; i + 1 < ss.Count; i++)
            {
                double a = ss[i], b = ss[i + 1], fa = f(a), fb = f(b);
                if (Math.Abs(fa) <= tolerance && Math.Abs(fb) <= tolerance && Math.Abs(f(0.5 * (a + b))) <= tolerance)
                {
                    if (events.Count == 0 || !events[events.Count - 1].IsOverlap) Add(events, curve, a, plane.ClosestPoint(curve.Evaluate(a)), true, tolerance);
                    continue;
                }
                if (fa * fb > 0 || (fb == 0 && i + 2 < ss.Count)) continue;
                for (int k = 0; k < 200 && b - a > 1e-15; k++)
                {
                    double m = 0.5 * (a + b), fm = f(m);
                    if (fa * fm <= 0) b = m; else { a = m; fa = fm; }
                }
                double s = fa == 0 ? a : b;
                Add(events, curve, s, plane.ClosestPoint(curve.Evaluate(s)), false, tolerance);
            }
            return events.Count == 0 ? null : new CurveIntersections(events);
        }

        /// <summary>Points where the curve comes within tolerance of the infinite line; null when none.</summary>
        public static CurveIntersections CurveLine(Curve curve, Line line, double tolerance, double overlapTolerance)
        {
            // overlapTolerance is ignored and every event is a point, whereas RhinoCommon also
            // reports overlaps where the curve runs along the line.
            if (curve == null || !line.IsValid) return null;
            var ss = curve.SampleParameters();
            Func<double, double> f = s => line.DistanceTo(curve.Evaluate(s), false);
            var events = new List<IntersectionEvent>();
            for (int i = 0; i < ss.Count; i++)
            {
                double fi = f(ss[i]);
                if ((i > 0 && f(ss[i - 1]) < fi) || (i + 1 < ss.Count && f(ss[i + 1]) < fi)) continue;
                // golden-section search for the nearest approach around this sample
                double a = ss[Math.Max(0, i - 1)], b = ss[Math.Min(ss.Count - 1, i + 1)], g = 0.5 * (Math.Sqrt(5) - 1);
                for (int k = 0; k < 200 && b - a > 1e-15; k++)
                {
                    double c = b - g * (b - a), d = a + g * (b - a);
                    if (f(c) < f(d)) b = d; else a = c;
                }
                double s = 0.5 * (a + b);
                if (f(s) <= tolerance) Add(events, curve, s, line.ClosestPoint(curve.Evaluate(s), false), false, tolerance);
            }
            return events.Count == 0 ? null : new CurveIntersections(events);
        }

        private static void Add(List<IntersectionEvent> events, Curve curve, double s, Point3d onB, bool overlap, double tolerance)
        {
            var p = curve.Evaluate(s);
            if (events.Count > 0 && events[events.Count - 1].PointA.DistanceTo(p) <= Math.Max(tolerance, 1e-9)) return;
            events.Add(new IntersectionEvent { PointA = p, PointB = onB, ParameterA = curve.Domain.ParameterAt(s), IsOverlap = overlap });
        }
    }
}

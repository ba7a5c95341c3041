// Stand-in for RhinoCommon: perpendicular (rotation-minimizing) frames, projection of a curve onto a plane,
// user strings on geometry and increasing intervals.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public abstract partial class Curve
    {
        /// <summary>Frames whose Z is the tangent, carried from one parameter to the next by double reflection
        /// (no twist); the parameters must increase. Null on fewer than two parameters.</summary>
        public Plane[] GetPerpendicularFrames(IEnumerable<double> parameters)
        {
            var ts = parameters?.ToList();
            if (ts == null || ts.Count < 2) return null;
            for (int i = 1; i < ts.Count; i++) if (ts[i] < ts[i - 1]) return null;
            var frames = new Plane[ts.Count];
            Point3d p = PointAt(ts[0]);
            Vector3d t = TangentAt(ts[0]), r = new Vector3d();
            r.PerpendicularTo(t); r.Unitize();
            frames[0] = new Plane(p, r, Vector3d.CrossProduct(t, r));
            for (int i = 1; i < ts.Count; i++)
            {
                for (int k = 1; k <= 16; k++)
                {
                    double u = ts[i - 1] + (ts[i] - ts[i - 1]) * k / 16.0;
                    Point3d p1 = PointAt(u); Vector3d t1 = TangentAt(u);
                    Vector3d v1 = p1 - p; double c1 = v1 * v1;
                    Vector3d rL = r, tL = t;
                    if (c1 > 1e-24) { rL = r - v1 * (2 / c1 * (v1 * r)); tL = t - v1 * (2 / c1 * (v1 * t)); }
                    Vector3d v2 = t1 - tL; double c2 = v2 * v2;
                    r = c2 > 1e-24 ? rL - v2 * (2 / c2 * (v2 * rL)) : rL;
                    p = p1; t = t1;
                }
                frames[i] = new Plane(p, r, Vector3d.CrossProduct(t, r));
            }
            return frames;
        }

        /// <summary>The curve moved straight onto the plane; null where the result is no longer a line,
        /// polyline or arc (an arc seen at a slant).</summary>
        public static Curve ProjectToPlane(Curve curve, Plane plane)
        {
            if (curve == null || !plane.IsValid || !Projectable(curve, plane.Normal)) return null;
            var n = plane.Normal; double d = n * new Vector3d(plane.Origin);
            var x = Geometry.Transform.Identity;
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++) x[i, j] -= n[i] * n[j];
                x[i, 3] = n[i] * d;
            }
            var dup = curve.DuplicateCurve();
            return dup.Transform(x) ? dup : null;
        }
        private static bool Projectable(Curve c, Vector3d n) =>
            c is ArcCurve a ? a.Arc.Plane.Normal.IsParallelTo(n, 1e-9) != 0
            : !(c is PolyCurve pc) || pc.Segments.All(s => Projectable(s, n));
    }

    public abstract partial class GeometryBase
    {
        private Dictionary<string, string> _userStrings;
        public bool SetUserString(string key, string value)
        {
            (_userStrings ??= new Dictionary<string, string>())[key] = value;
            return true;
        }
    }

    public partial struct Interval
    {
        public void MakeIncreasing() { if (T0 > T1) Swap(); }
    }
}

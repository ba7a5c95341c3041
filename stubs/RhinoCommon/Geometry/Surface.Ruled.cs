// Stand-in for RhinoCommon: ruled (degree-1 in V) NURBS surfaces between two rail curves, the NURBS form of the
// stand-in's other surfaces (planes and extrusions are ruled too), and the cylinder / cone tests on them.
using System;

namespace Rhino.Geometry
{
    /// <summary>A ruled surface: straight rulings from rail A (v = 0) to rail B (v = 1).</summary>
    public partial class NurbsSurface : Surface
    {
        internal Curve _a, _b;
        internal NurbsSurface(Curve a, Curve b) { _a = a.DuplicateCurve(); _b = b.DuplicateCurve(); }
        internal override Point3d EvaluateNatural(double su, double sv) { var p = _a.Evaluate(su); return p + (_b.Evaluate(su) - p) * sv; }
        internal override bool TransformShape(Transform xform) => _a.Transform(xform) && _b.Transform(xform);
        internal override Surface CopyShape() => new NurbsSurface(_a, _b);
        internal override bool NaturalRails(out Curve a, out Curve b) { a = _a; b = _b; return true; }
        public override bool IsValid => base.IsValid && _a.IsValid && _b.IsValid;
    }

    public abstract partial class Surface
    {
        /// <summary>Rails a, b with the natural surface S(su, sv) = a(su) + (b(su) - a(su)) sv, where the shape is ruled that way.</summary>
        internal virtual bool NaturalRails(out Curve a, out Curve b) { a = b = null; return false; }

        public NurbsSurface ToNurbsSurface()
        {
            if (!NaturalRails(out var a, out var b)) return null;
            var n = new NurbsSurface(a, b) { _domU = _domU, _domV = _domV, _swapped = _swapped, _revU = _revU, _revV = _revV };
            return n;
        }
        public bool IsCylinder() => IsCylinder(RhinoMath.ZeroTolerance);
        public bool IsCylinder(double tolerance) => CircularRails(tolerance, true);
        public bool IsCone() => IsCone(RhinoMath.ZeroTolerance);
        public bool IsCone(double tolerance) => CircularRails(tolerance, false);

        /// <summary>Both rails are coaxial arcs joined by rulings along the axis (cylinder) or through a common apex (cone).</summary>
        private bool CircularRails(double tol, bool cylinder)
        {
            if (!NaturalRails(out var a, out var b)) return false;
            if (!a.TryGetArc(out Arc arcA, tol) || !b.TryGetArc(out Arc arcB, tol)) return false;
            var axis = arcA.Plane.ZAxis;
            var d = arcB.Center - arcA.Center;
            if (d.Length <= tol || Vector3d.CrossProduct(d, axis).Length > tol) return false;
            if (cylinder != (Math.Abs(arcA.Radius - arcB.Radius) <= tol)) return false;
            foreach (var s in new[] { 0, 0.25, 0.5, 0.75, 1 })
            {
                Vector3d ra = a.Evaluate(s) - arcA.Center, rb = b.Evaluate(s) - arcB.Center;
                ra.Unitize(); rb.Unitize();
                if (ra * rb < 1 - 1e-6) return false;
            }
            return true;
        }
    }

    public partial class PlaneSurface
    {
        internal override bool NaturalRails(out Curve a, out Curve b)
        {
            a = new LineCurve(EvaluateNatural(0, 0), EvaluateNatural(1, 0));
            b = new LineCurve(EvaluateNatural(0, 1), EvaluateNatural(1, 1));
            return true;
        }
    }

    public partial class Extrusion
    {
        internal override bool NaturalRails(out Curve a, out Curve b)
        {
            a = _profile.DuplicateCurve(); b = _profile.DuplicateCurve(); b.Translate(_path);
            return true;
        }
    }

    public partial class BrepFace
    {
        internal override bool NaturalRails(out Curve a, out Curve b)
        {
            a = b = null;
            // the face evaluates its surface through that surface's own transpose / reverse flags
            return !_srf._swapped && !_srf._revU && !_srf._revV && _srf.NaturalRails(out a, out b);
        }
    }
}

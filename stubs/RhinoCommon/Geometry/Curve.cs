// Stand-in for RhinoCommon: curves. Each curve is evaluated through a normalized parameter s in [0,1]
// that its Domain maps to; lines, polylines and arcs are exact, other evaluations are sampled.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.DocObjects;

namespace Rhino.Geometry
{
    /// <summary>
    /// Curves that are joined become a PolyCurve, which keeps each segment's own domain laid end to
    /// end inside its own domain, so evaluation, trimming and length first find the segment and
    /// then work in that segment's parameters.
    /// </summary>
    public enum CurveEnd { None = 0, Start = 1, End = 2, Both = 3 }

    public abstract partial class Curve : GeometryBase
    {
        protected internal Interval _domain = new Interval(0, 1);

        /// <summary>The point at the normalized parameter s (0 at the start, 1 at the end).</summary>
        internal abstract Point3d Evaluate(double s);
        /// <summary>Number of smooth pieces; span i covers [i/n, (i+1)/n] of the normalized parameter.</summary>
        internal virtual int Spans => 1;
        /// <summary>The piece of the curve between normalized parameters a &lt; b.</summary>
        internal abstract Curve TrimNormalized(double a, double b);
        internal abstract void ReverseInPlace();

        public override ObjectType ObjectType => ObjectType.Curve;
        public virtual Interval Domain
        {
            get => _domain;
            set { if (value.IsIncreasing) _domain = value; }
        }
        public int SpanCount => Spans;
        public Interval SpanDomain(int spanIndex) =>
            new Interval(_domain.ParameterAt(spanIndex / (double)Spans), _domain.ParameterAt((spanIndex + 1) / (double)Spans));
        protected internal double Norm(double t) => _domain.NormalizedParameterAt(t);

        public Point3d PointAt(double t) => Evaluate(Norm(t));
        public Point3d PointAtStart => Evaluate(0);
        public Point3d PointAtEnd => Evaluate(1);
        public Point3d PointAtMid => Evaluate(0.5);
        public virtual Vector3d TangentAt(double t)
        {
            var v = Derivative(Norm(t));
            v.Unitize();
            return v;
        }
        public Vector3d TangentAtStart => TangentAt(_domain.T0);
        public Vector3d TangentAtEnd => TangentAt(_domain.T1);
        /// <summary>Derivative with respect to s (one-sided at span ends, inside the span).</summary>
        internal virtual Vector3d Derivative(double s)
        {
            const double h = 1e-7;
            double a = Math.Max(0, s - h), b = Math.Min(1, s + h);
            // stay inside the span that s belongs to (at a kink the tangent of the following span, at the end the last)
            int n = Spans;
            if (n > 1)
            {
                int i = Math.Min(n - 1, (int)Math.Floor(s * n + 1e-12));
                double lo = i / (double)n, hi = (i + 1) / (double)n;
                a = Math.Max(lo, a); b = Math.Min(hi, b);
                if (b - a < h) { a = Math.Max(lo, b - h); }
            }
            // The derivative is a finite difference of two evaluations about 1e-7 apart, so
            // tangents on curves without an override are approximate, whereas RhinoCommon
            // evaluates derivatives exactly.
            return (Evaluate(b) - Evaluate(a)) / (b - a);
        }

        public virtual bool IsClosed => PointAtStart.DistanceTo(PointAtEnd) <= RhinoMath.ZeroTolerance && !IsLinear();
        public override bool IsValid => _domain.IsIncreasing && GetLength() > RhinoMath.ZeroTolerance;

        /// <summary>Polyline through the curve: exact for polylines, 64 samples a span otherwise.</summary>
        internal virtual List<double> SampleParameters()
        {
            var s = new List<double>();
            int n = Spans * 64;
            for (int i = 0; i <= n; i++) s.Add(i / (double)n);
            return s;
        }

        public virtual double GetLength() => LengthBetween(0, 1);
        public double GetLength(Interval subdomain) => LengthBetween(Norm(subdomain.Min), Norm(subdomain.Max));
        /// <summary>
        /// Length here is the sum of chords between sampled points, at least 8 and about 256 per
        /// span, so on curved spans it comes out slightly short, whereas RhinoCommon integrates
        /// length to a tolerance.
        /// </summary>
        internal virtual double LengthBetween(double a, double b)
        {
            double l = 0; var prev = Evaluate(a);
            int n = Math.Max(8, (int)Math.Ceiling((b - a) * Spans * 256));
            for (int i = 1; i <= n; i++) { var p = Evaluate(a + (b - a) * i / n); l += p.DistanceTo(prev); prev = p; }
            return l;
        }
        public bool LengthParameter(double segmentLength, out double t)
        {
            t = RhinoMath.UnsetValue;
            double total = GetLength();
            if (segmentLength < -RhinoMath.SqrtEpsilon || segmentLength > total + RhinoMath.SqrtEpsilon) return false;
            t = _domain.ParameterAt(LengthToNormalized(Math.Max(0, Math.Min(total, segmentLength))));
            return true;
        }
        public bool NormalizedLengthParameter(double s, out double t) => LengthParameter(s * GetLength(), out t);
        public Point3d PointAtNormalizedLength(double length) => NormalizedLengthParameter(length, out double t) ? PointAt(t) : Point3d.Unset;
        internal virtual double LengthToNormalized(double length)
        {
            double lo = 0, hi = 1;
            for (int i = 0; i < 60; i++)
            {
                double mid = 0.5 * (lo + hi);
                if (LengthBetween(0, mid) < length) lo = mid; else hi = mid;
            }
            return 0.5 * (lo + hi);
        }

        public Curve Trim(double t0, double t1) => Trim(new Interval(t0, t1));
        public Curve Trim(Interval domain)
        {
            double a = Norm(domain.T0), b = Norm(domain.T1);
            if (double.IsNaN(a) || double.IsNaN(b)) return null;
            a = Math.Max(0, Math.Min(1, a)); b = Math.Max(0, Math.Min(1, b));
            Curve piece;
            if (b - a > 1e-12) piece = TrimNormalized(a, b);
            else if (IsClosed && a - b > 1e-12)
                piece = Join(new[] { TrimNormalized(a, 1), TrimNormalized(0, b) });
            else return null;
            if (piece == null) return null;
            piece.Domain = new Interval(domain.T0, domain.T0 < domain.T1 ? domain.T1 : domain.T1 + _domain.Length);
            return piece;
        }
        public Curve[] Split(double t) => Split(new[] { t });
        public Curve[] Split(IEnumerable<double> t)
        {
            var ts = t.Where(x => x > _domain.T0 + 1e-12 && x < _domain.T1 - 1e-12).Distinct().OrderBy(x => x).ToList();
            if (ts.Count == 0) return new Curve[0];
            var cuts = new List<double> { _domain.T0 }; cuts.AddRange(ts); cuts.Add(_domain.T1);
            var res = new List<Curve>();
            for (int i = 0; i + 1 < cuts.Count; i++) res.Add(Trim(cuts[i], cuts[i + 1]));
            return res.ToArray();
        }

        public bool Reverse()
        {
            ReverseInPlace();
            _domain = new Interval(-_domain.T1, -_domain.T0);
            return true;
        }
        public Curve DuplicateCurve() => (Curve)Duplicate();

        /// <summary>
        /// The result is the best sample, refined by stepping around it with a shrinking step. On a
        /// curve that passes near the test point twice, this can settle on the farther pass,
        /// whereas RhinoCommon returns the global closest point.
        /// </summary>
        public virtual bool ClosestPoint(Point3d testPoint, out double t)
        {
            var ps = SampleParameters();
            double best = double.MaxValue, bs = 0;
            for (int i = 0; i < ps.Count; i++)
            {
                double d = Evaluate(ps[i]).DistanceTo(testPoint);
                if (d < best) { best = d; bs = ps[i]; }
            }
            double step = 1.0 / ps.Count;
            bool closed = IsClosed;
            for (int k = 0; k < 60; k++)
            {
                // a closed curve is searched across its seam
                double a = closed ? (bs - step + 1) % 1 : Math.Max(0, bs - step), b = closed ? (bs + step) % 1 : Math.Min(1, bs + step);
                double da = Evaluate(a).DistanceTo(testPoint), db = Evaluate(b).DistanceTo(testPoint);
                if (da < best) { best = da; bs = a; } else if (db < best) { best = db; bs = b; } else step *= 0.5;
            }
            t = _domain.ParameterAt(bs);
            return true;
        }
        public bool ClosestPoint(Point3d testPoint, out double t, double maximumDistance)
        {
            ClosestPoint(testPoint, out t);
            return maximumDistance <= 0 || PointAt(t).DistanceTo(testPoint) <= maximumDistance;
        }

        public double[] DivideByCount(int segmentCount, bool includeEnds) => DivideByCount(segmentCount, includeEnds, out _);
        public double[] DivideByCount(int segmentCount, bool includeEnds, out Point3d[] points)
        {
            points = null;
            if (segmentCount < 1) return null;
            double total = GetLength();
            if (total <= 0) return null;
            var ts = new List<double>();
            bool closed = IsClosed;
            for (int i = 0; i <= segmentCount; i++)
            {
                if (!includeEnds && (i == 0 || i == segmentCount)) continue;
                if (closed && i == segmentCount) continue;
                LengthParameter(total * i / segmentCount, out double t);
                ts.Add(t);
            }
            points = ts.Select(PointAt).ToArray();
            return ts.ToArray();
        }
        public double[] DivideByLength(double segmentLength, bool includeEnds) => DivideByLength(segmentLength, includeEnds, out _);
        public double[] DivideByLength(double segmentLength, bool includeEnds, out Point3d[] points)
        {
            points = null;
            double total = GetLength();
            if (segmentLength <= 0 || segmentLength > total) return null;
            var ts = new List<double>();
            if (includeEnds) ts.Add(_domain.T0);
            for (double l = segmentLength; l < total - 1e-9; l += segmentLength) { LengthParameter(l, out double t); ts.Add(t); }
            if (includeEnds && !IsClosed && Math.Abs(total - ts.Count * segmentLength) <= 1e-9) ts.Add(_domain.T1);
            points = ts.Select(PointAt).ToArray();
            return ts.ToArray();
        }

        public bool IsLinear() => IsLinear(RhinoMath.ZeroTolerance);
        public virtual bool IsLinear(double tolerance)
        {
            var line = new Line(PointAtStart, PointAtEnd);
            if (!line.IsValid) return false;
            return SampleParameters().All(s => line.DistanceTo(Evaluate(s), true) <= Math.Max(tolerance, 1e-9));
        }
        public bool IsPlanar() => IsPlanar(RhinoMath.ZeroTolerance);
        public bool IsPlanar(double tolerance) => TryGetPlane(out _, tolerance);
        public bool TryGetPlane(out Plane plane) => TryGetPlane(out plane, RhinoMath.ZeroTolerance);
        public virtual bool TryGetPlane(out Plane plane, double tolerance)
        {
            // as in the kernel, a curve or surface that is not planar leaves world XY here
            plane = Plane.WorldXY;
            var pts = SampleParameters().Select(Evaluate).ToList();
            var o = pts[0];
            Vector3d n = Vector3d.Zero;
            for (int i = 1; i + 1 < pts.Count; i++) n += Vector3d.CrossProduct(pts[i] - o, pts[i + 1] - o);
            if (n.IsTiny(1e-12))
            {
                if (!IsLinear(tolerance)) return false;
                var d = PointAtEnd - PointAtStart; var up = new Vector3d(); up.PerpendicularTo(d);
                plane = new Plane(o, d, up);
                return true;
            }
            var dir = pts.Skip(1).FirstOrDefault(p => p.DistanceTo(o) > 1e-9) - o;
            var pl = new Plane(o, dir, Vector3d.CrossProduct(n, dir));
            if (pts.Any(p => Math.Abs(pl.DistanceTo(p)) > Math.Max(tolerance, 1e-9))) return false;
            plane = pl;
            return true;
        }
        public bool TryGetPolyline(out Polyline polyline)
        {
            polyline = null;
            if (this is PolylineCurve pc) { polyline = new Polyline(pc.Points); return true; }
            if (this is LineCurve lc) { polyline = new Polyline(new[] { lc.Line.From, lc.Line.To }); return true; }
            if (this is PolyCurve poly && poly.Segments.All(c => c is LineCurve || c is PolylineCurve))
            {
                polyline = new Polyline();
                foreach (var seg in poly.Segments)
                {
                    seg.TryGetPolyline(out var pl);
                    polyline.AddRange(polyline.Count == 0 ? pl : pl.Skip(1));
                }
                return true;
            }
            return false;
        }
        public bool TryGetArc(out Arc arc) => TryGetArc(out arc, RhinoMath.ZeroTolerance);
        public virtual bool TryGetArc(out Arc arc, double tolerance)
        {
            arc = new Arc();
            var candidate = new Arc(PointAtStart, PointAt(_domain.Mid), PointAtEnd);
            if (IsClosed)
            {
                var c = new Circle(PointAtStart, PointAt(_domain.ParameterAt(1 / 3.0)), PointAt(_domain.ParameterAt(2 / 3.0)));
                if (!c.IsValid) return false;
                candidate = new Arc(c, 2 * Math.PI);
            }
            if (!candidate.IsValid) return false;
            if (SampleParameters().Any(s => candidate.ClosestPoint(Evaluate(s)).DistanceTo(Evaluate(s)) > Math.Max(tolerance, 1e-9))) return false;
            arc = candidate;
            return true;
        }
        public bool TryGetCircle(out Circle circle) => TryGetCircle(out circle, RhinoMath.ZeroTolerance);
        public bool TryGetCircle(out Circle circle, double tolerance)
        {
            circle = new Circle();
            if (!IsClosed || !TryGetArc(out Arc arc, tolerance) || !arc.IsCircle) return false;
            circle = new Circle(arc.Plane, arc.Radius);
            return true;
        }

        /// <summary>
        /// The accurate flag is ignored and the box covers only sampled points, so it can miss
        /// extremes that fall between samples, whereas RhinoCommon's accurate box is tight.
        /// </summary>
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(SampleParameters().Select(Evaluate));
        public override bool Transform(Transform xform) => TransformShape(xform);
        internal abstract bool TransformShape(Transform xform);

        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves) => JoinCurves(inputCurves, RhinoMath.SqrtEpsilon);
        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves, double joinTolerance)
        {
            var pool = inputCurves.Where(c => c != null).Select(c => c.DuplicateCurve()).ToList();
            var result = new List<Curve>();
            while (pool.Count > 0)
            {
                var chain = new List<Curve> { pool[0] };
                pool.RemoveAt(0);
                bool grown = true;
                while (grown && !(chain.Count > 1 && chain[0].PointAtStart.DistanceTo(chain[chain.Count - 1].PointAtEnd) <= joinTolerance))
                {
                    grown = false;
                    for (int i = 0; i < pool.Count; i++)
                    {
                        var c = pool[i]; var end = chain[chain.Count - 1].PointAtEnd; var start = chain[0].PointAtStart;
                        if (c.PointAtStart.DistanceTo(end) <= joinTolerance) chain.Add(c);
                        else if (c.PointAtEnd.DistanceTo(end) <= joinTolerance) { c.Reverse(); chain.Add(c); }
                        else if (c.PointAtEnd.DistanceTo(start) <= joinTolerance) chain.Insert(0, c);
                        else if (c.PointAtStart.DistanceTo(start) <= joinTolerance) { c.Reverse(); chain.Insert(0, c); }
                        else continue;
                        pool.RemoveAt(i); grown = true; break;
                    }
                }
                result.Add(chain.Count == 1 ? chain[0] : Join(chain));
            }
            return result.ToArray();
        }
        internal static Curve Join(IEnumerable<Curve> chain)
        {
            var pc = new PolyCurve();
            foreach (var c in chain) pc.Append(c);
            return pc;
        }

    }

    public partial class LineCurve : Curve
    {
        public LineCurve(Line line) { Line = line; _domain = new Interval(0, line.Length); }
        public LineCurve(Point3d from, Point3d to) : this(new Line(from, to)) { }
        public LineCurve(Line line, double t0, double t1) { Line = line; _domain = new Interval(t0, t1); }
        public Line Line { get; set; }
        internal override Point3d Evaluate(double s) => Line.PointAt(s);
        internal override Vector3d Derivative(double s) => Line.Direction;
        internal override double LengthBetween(double a, double b) => Line.Length * (b - a);
        internal override double LengthToNormalized(double length) => Line.Length == 0 ? 0 : length / Line.Length;
        internal override List<double> SampleParameters() => new List<double> { 0, 0.5, 1 };
        public override bool IsClosed => false;
        public override bool IsLinear(double tolerance) => Line.IsValid;
        internal override Curve TrimNormalized(double a, double b) => new LineCurve(new Line(Line.PointAt(a), Line.PointAt(b)));
        internal override void ReverseInPlace() { var l = Line; l.Flip(); Line = l; }
        internal override bool TransformShape(Transform xform) { var l = Line; l.Transform(xform); Line = l; return true; }
        public override GeometryBase Duplicate() => new LineCurve(Line, _domain.T0, _domain.T1);
        public override BoundingBox GetBoundingBox(bool accurate) => Line.BoundingBox;
    }

    public partial class PolylineCurve : Curve
    {
        public PolylineCurve() : this(new Point3d[0]) { }
        public PolylineCurve(IEnumerable<Point3d> points)
        {
            Points = new List<Point3d>(points);
            _domain = new Interval(0, Math.Max(1, Points.Count - 1));
        }
        internal List<Point3d> Points;
        public int PointCount => Points.Count;
        public Point3d Point(int index) => Points[index];
        public Polyline ToPolyline() => new Polyline(Points);
        internal override int Spans => Math.Max(1, Points.Count - 1);
        public override bool IsValid => Points.Count >= 2 && GetLength() > RhinoMath.ZeroTolerance && _domain.IsIncreasing;
        internal override Point3d Evaluate(double s)
        {
            if (Points.Count == 0) return Point3d.Unset;
            if (Points.Count == 1) return Points[0];
            double x = s * (Points.Count - 1);
            int i = Math.Max(0, Math.Min(Points.Count - 2, (int)Math.Floor(x)));
            return new Line(Points[i], Points[i + 1]).PointAt(x - i);
        }
        internal override Vector3d Derivative(double s)
        {
            if (Points.Count < 2) return Vector3d.Zero;
            int i = Math.Max(0, Math.Min(Points.Count - 2, (int)Math.Floor(s * (Points.Count - 1) + 1e-12)));
            return (Points[i + 1] - Points[i]) * (Points.Count - 1);
        }
        internal override List<double> SampleParameters()
        {
            var r = new List<double>();
            int n = Math.Max(1, Points.Count - 1);
            for (int i = 0; i <= n; i++) { r.Add(i / (double)n); if (i < n) r.Add((i + 0.5) / n); }
            return r;
        }
        internal override double LengthBetween(double a, double b)
        {
            var pts = new List<Point3d> { Evaluate(a) };
            int n = Points.Count - 1;
            for (int i = 1; i < n; i++) if (i / (double)n > a && i / (double)n < b) pts.Add(Points[i]);
            pts.Add(Evaluate(b));
            double l = 0;
            for (int i = 1; i < pts.Count; i++) l += pts[i].DistanceTo(pts[i - 1]);
            return l;
        }
        internal override double LengthToNormalized(double length)
        {
            int n = Points.Count - 1;
            for (int i = 0; i < n; i++)
            {
                double seg = Points[i].DistanceTo(Points[i + 1]);
                if (length <= seg || i == n - 1) return (i + (seg == 0 ? 0 : Math.Min(1, length / seg))) / n;
                length -= seg;
            }
            return 0;
        }
        public override bool IsClosed => Points.Count > 3 && Points[0].DistanceTo(Points[Points.Count - 1]) <= RhinoMath.ZeroTolerance;
        internal override Curve TrimNormalized(double a, double b)
        {
            int n = Points.Count - 1;
            var pts = new List<Point3d> { Evaluate(a) };
            for (int i = 1; i < n; i++) if (i / (double)n > a + 1e-12 && i / (double)n < b - 1e-12) pts.Add(Points[i]);
            pts.Add(Evaluate(b));
            return pts.Count == 2 ? (Curve)new LineCurve(pts[0], pts[1]) : new PolylineCurve(pts);
        }
        internal override void ReverseInPlace() => Points.Reverse();
        internal override bool TransformShape(Transform xform) { for (int i = 0; i < Points.Count; i++) Points[i] = xform * Points[i]; return true; }
        public override GeometryBase Duplicate() => new PolylineCurve(Points) { _domain = _domain };
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Points);
    }

    public partial class ArcCurve : Curve
    {
        public ArcCurve(Arc arc) { Arc = arc; _domain = new Interval(0, arc.Angle); }
        public ArcCurve(Circle circle) : this(new Arc(circle, 2 * Math.PI)) { }
        public ArcCurve(Arc arc, double t0, double t1) { Arc = arc; _domain = new Interval(t0, t1); }
        public Arc Arc { get; set; }
        public double Radius => Arc.Radius;
        public double AngleRadians => Arc.Angle;
        internal override Point3d Evaluate(double s) => Arc.PointAt(Arc.AngleDomain.ParameterAt(s));
        internal override Vector3d Derivative(double s) => Arc.TangentAt(Arc.AngleDomain.ParameterAt(s)) * (Arc.Angle * Arc.Radius);
        internal override double LengthBetween(double a, double b) => Arc.Length * (b - a);
        internal override double LengthToNormalized(double length) => length / Arc.Length;
        public override bool IsClosed => Arc.IsCircle;
        public override bool IsLinear(double tolerance) => false;
        public override bool TryGetArc(out Arc arc, double tolerance) { arc = Arc; return true; }
        internal override Curve TrimNormalized(double a, double b)
        {
            var arc = Arc;
            arc.AngleDomain = new Interval(Arc.AngleDomain.ParameterAt(a), Arc.AngleDomain.ParameterAt(b));
            return new ArcCurve(arc);
        }
        internal override void ReverseInPlace() { var a = Arc; a.Reverse(); Arc = a; }
        internal override bool TransformShape(Transform xform) { var a = Arc; a.Transform(xform); Arc = a; return true; }
        public override GeometryBase Duplicate() => new ArcCurve(Arc, _domain.T0, _domain.T1);
        public override BoundingBox GetBoundingBox(bool accurate) => Arc.BoundingBox();
    }

    /// <summary>Curves joined end to end; segment i covers [i/n, (i+1)/n] of the normalized parameter.</summary>
    public partial class PolyCurve : Curve
    {
        private readonly List<Curve> _segments = new List<Curve>();
        public PolyCurve() { _domain = new Interval(0, 0); }
        internal IReadOnlyList<Curve> Segments => _segments;
        public int SegmentCount => _segments.Count;
        public Curve SegmentCurve(int index) => _segments[index];
        public bool Append(Curve curve)
        {
            if (curve == null) return false;
            var add = curve is PolyCurve pc ? pc._segments.Select(c => c.DuplicateCurve()).ToList() : new List<Curve> { curve.DuplicateCurve() };
            foreach (var c in add) { c._domain = new Interval(_domain.T1, _domain.T1 + c._domain.Length); _segments.Add(c); _domain = new Interval(_domain.T0, c._domain.T1); }
            return true;
        }
        public bool Append(Line line) => Append(new LineCurve(line));
        public bool Append(Arc arc) => Append(new ArcCurve(arc));
        public Curve[] Explode() => _segments.Select(c => c.DuplicateCurve()).ToArray();
        internal override int Spans => Math.Max(1, _segments.Sum(c => c.SpanCount));
        private (Curve seg, double s) Locate(double s)
        {
            // segments keep their own domains inside this curve's parameter range
            double t = _domain.ParameterAt(s);
            var seg = _segments.FirstOrDefault(c => t <= c._domain.T1 + 1e-12) ?? _segments[_segments.Count - 1];
            return (seg, Math.Max(0, Math.Min(1, seg._domain.NormalizedParameterAt(t))));
        }
        public override Interval Domain
        {
            get => _domain;
            set
            {
                if (!value.IsIncreasing || _segments.Count == 0) return;
                var old = _domain;
                foreach (var c in _segments)
                    c._domain = new Interval(value.ParameterAt(old.NormalizedParameterAt(c._domain.T0)), value.ParameterAt(old.NormalizedParameterAt(c._domain.T1)));
                _domain = value;
            }
        }
        internal override Point3d Evaluate(double s) { var (c, u) = Locate(s); return c.Evaluate(u); }
        internal override Vector3d Derivative(double s) { var (c, u) = Locate(s); return c.Derivative(u) * (_domain.Length / c._domain.Length); }
        internal override List<double> SampleParameters()
        {
            var r = new List<double>();
            foreach (var c in _segments)
                foreach (var u in c.SampleParameters()) r.Add(_domain.NormalizedParameterAt(c._domain.ParameterAt(u)));
            return r;
        }
        public override double GetLength() => _segments.Sum(c => c.GetLength());
        internal override double LengthBetween(double a, double b)
        {
            double ta = _domain.ParameterAt(a), tb = _domain.ParameterAt(b), l = 0;
            foreach (var c in _segments)
            {
                double lo = Math.Max(ta, c._domain.T0), hi = Math.Min(tb, c._domain.T1);
                if (hi > lo) l += c.LengthBetween(c._domain.NormalizedParameterAt(lo), c._domain.NormalizedParameterAt(hi));
            }
            return l;
        }
        internal override double LengthToNormalized(double length)
        {
            foreach (var c in _segments)
            {
                double l = c.GetLength();
                if (length <= l || c == _segments[_segments.Count - 1])
                    return _domain.NormalizedParameterAt(c._domain.ParameterAt(c.LengthToNormalized(Math.Min(length, l))));
                length -= l;
            }
            return 0;
        }
        public override bool IsClosed => _segments.Count > 0 && PointAtStart.DistanceTo(PointAtEnd) <= RhinoMath.SqrtEpsilon && GetLength() > 0 && !IsLinear();
        internal override Curve TrimNormalized(double a, double b)
        {
            double ta = _domain.ParameterAt(a), tb = _domain.ParameterAt(b);
            var parts = new List<Curve>();
            foreach (var c in _segments)
            {
                double lo = Math.Max(ta, c._domain.T0), hi = Math.Min(tb, c._domain.T1);
                if (hi - lo > 1e-12) parts.Add(c.Trim(lo, hi));
            }
            if (parts.Count == 1) return parts[0];
            return Join(parts);
        }
        internal override void ReverseInPlace()
        {
            // Reverse() then sets this curve's domain to [-T1, -T0]; the segments are laid out in it here
            _segments.Reverse();
            double t = -_domain.T1;
            foreach (var c in _segments) { double len = c._domain.Length; c.ReverseInPlace(); c._domain = new Interval(t, t + len); t += len; }
        }
        internal override bool TransformShape(Transform xform) { foreach (var c in _segments) c.Transform(xform); return true; }
        public override GeometryBase Duplicate()
        {
            var p = new PolyCurve();
            foreach (var c in _segments) p._segments.Add(c.DuplicateCurve());
            p._domain = _domain;
            return p;
        }
        public override BoundingBox GetBoundingBox(bool accurate)
        {
            var bb = BoundingBox.Empty;
            foreach (var c in _segments) bb.Union(c.GetBoundingBox(accurate));
            return bb;
        }
    }
}

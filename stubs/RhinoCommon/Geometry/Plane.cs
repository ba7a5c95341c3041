// Stand-in for RhinoCommon: planes, lines, polylines, arcs and circles (exact).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public partial struct Plane
    {
        private Point3d _origin;
        private Vector3d _x, _y, _z;

        public Plane(Point3d origin, Vector3d normal) : this()
        {
            var z = normal; z.Unitize();
            var x = new Vector3d(); x.PerpendicularTo(z); x.Unitize();
            var y = Vector3d.CrossProduct(z, x); y.Unitize();
            _origin = origin; _x = x; _y = y; _z = z;
        }
        public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection) : this()
        {
            var x = xDirection; x.Unitize();
            var z = Vector3d.CrossProduct(xDirection, yDirection); z.Unitize();
            var y = Vector3d.CrossProduct(z, x); y.Unitize();
            _origin = origin; _x = x; _y = y; _z = z;
        }
        public Plane(Point3d origin, Point3d xPoint, Point3d yPoint) : this(origin, xPoint - origin, yPoint - origin) { }
        public Plane(Plane other) : this() { this = other; }

        public Point3d Origin { get => _origin; set => _origin = value; }
        public Vector3d XAxis { get => _x; set => _x = value; }
        public Vector3d YAxis { get => _y; set => _y = value; }
        public Vector3d ZAxis { get => _z; set => _z = value; }
        public Vector3d Normal => _z;
        public bool IsValid => _origin.IsValid && _x.IsValid && _z.IsValid && Math.Abs(_x.Length - 1) < 1e-6 && Math.Abs(_z.Length - 1) < 1e-6;
        public static Plane WorldXY => new Plane(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis);
        public static Plane Unset => new Plane { _origin = Point3d.Unset, _x = Vector3d.Unset, _y = Vector3d.Unset, _z = Vector3d.Unset };

        public Point3d PointAt(double u, double v) => _origin + _x * u + _y * v;
        public Point3d PointAt(double u, double v, double w) => _origin + _x * u + _y * v + _z * w;
        public double DistanceTo(Point3d testPoint) => (testPoint - _origin) * _z;
        public Point3d ClosestPoint(Point3d testPoint) => testPoint - _z * DistanceTo(testPoint);
        public bool ClosestParameter(Point3d testPoint, out double s, out double t)
        {
            var d = testPoint - _origin;
            s = d * _x; t = d * _y;
            return IsValid;
        }
        public bool Translate(Vector3d delta) { _origin += delta; return true; }
        public bool Rotate(double angle, Vector3d axis) => Rotate(angle, axis, _origin);
        public bool Rotate(double angle, Vector3d axis, Point3d centerOfRotation) => Transform(Geometry.Transform.Rotation(angle, axis, centerOfRotation));
        public bool Transform(Transform xform)
        {
            var o = xform * _origin;
            var x = xform * _x; var y = xform * _y;
            this = new Plane(o, x, y);
            return true;
        }
        public void Flip() { var t = _x; _x = _y; _y = t; _z = -_z; }
        public override string ToString() => $"O({_origin}) Z({_z})";
    }

    public partial struct Line
    {
        public Line(Point3d from, Point3d to) { From = from; To = to; }
        public Line(Point3d start, Vector3d span) : this(start, start + span) { }
        public Line(Point3d start, Vector3d direction, double length) : this(start, start + UnitOf(direction) * length) { }
        public Line(double x0, double y0, double z0, double x1, double y1, double z1) : this(new Point3d(x0, y0, z0), new Point3d(x1, y1, z1)) { }
        private static Vector3d UnitOf(Vector3d v) { v.Unitize(); return v; }
        public Point3d From { get; set; }
        public Point3d To { get; set; }
        public Vector3d Direction => To - From;
        public double Length => From.DistanceTo(To);
        public bool IsValid => From.IsValid && To.IsValid && From != To;
        public static Line Unset => new Line(Point3d.Unset, Point3d.Unset);
        public Point3d PointAt(double t) => From + (To - From) * t;
        public double ClosestParameter(Point3d testPoint)
        {
            var d = Direction; double l2 = d.SquareLength;
            return l2 == 0 ? 0 : ((testPoint - From) * d) / l2;
        }
        public Point3d ClosestPoint(Point3d testPoint, bool limitToFiniteSegment)
        {
            double t = ClosestParameter(testPoint);
            if (limitToFiniteSegment) t = Math.Max(0, Math.Min(1, t));
            return PointAt(t);
        }
        public double DistanceTo(Point3d testPoint, bool limitToFiniteSegment) => ClosestPoint(testPoint, limitToFiniteSegment).DistanceTo(testPoint);
        public void Flip() { var t = From; From = To; To = t; }
        public bool Transform(Transform xform) { From = xform * From; To = xform * To; return true; }
        public BoundingBox BoundingBox => new BoundingBox(new[] { From, To });
        /// <summary>
        /// ToNurbsCurve returns a LineCurve in this stub, while RhinoCommon's Line.ToNurbsCurve
        /// returns a NurbsCurve, so code that needs NURBS members gets a different curve type here.
        /// </summary>
        public LineCurve ToNurbsCurve() => new LineCurve(this);
        public static bool operator ==(Line a, Line b) => a.From == b.From && a.To == b.To;
        public static bool operator !=(Line a, Line b) => !(a == b);
        public override bool Equals(object obj) => obj is Line l && this == l;
        public override int GetHashCode() => From.GetHashCode() ^ (To.GetHashCode() * 31);
    }

    public partial class Polyline : List<Point3d>
    {
        public Polyline() { }
        public Polyline(int initialCapacity) : base(initialCapacity) { }
        public Polyline(IEnumerable<Point3d> collection) : base(collection) { }
        /// <summary>
        /// This stub only checks that there are at least two points. RhinoCommon's Polyline.IsValid
        /// also rejects invalid points and zero-length segments, so a polyline with repeated points
        /// passes here but fails in Rhino.
        /// </summary>
        public bool IsValid => Count >= 2 && SegmentCount > 0;
        public bool IsClosed => Count > 2 && this[0].DistanceTo(this[Count - 1]) <= RhinoMath.ZeroTolerance;
        public int SegmentCount => Math.Max(0, Count - 1);
        public double Length { get { double l = 0; for (int i = 1; i < Count; i++) l += this[i - 1].DistanceTo(this[i]); return l; } }
        public Point3d First => this[0];
        public Point3d Last => this[Count - 1];
        public Line SegmentAt(int index) => new Line(this[index], this[index + 1]);
        public Point3d PointAt(double t)
        {
            int i = (int)Math.Floor(t);
            if (i < 0) i = 0;
            if (i > SegmentCount - 1) i = SegmentCount - 1;
            return SegmentAt(i).PointAt(t - i);
        }
        public Polyline Duplicate() => new Polyline(this);
        public PolylineCurve ToPolylineCurve() => new PolylineCurve(this);
        /// <summary>
        /// ToNurbsCurve returns a PolylineCurve in this stub, while RhinoCommon's
        /// Polyline.ToNurbsCurve returns a NurbsCurve.
        /// </summary>
        public PolylineCurve ToNurbsCurve() => new PolylineCurve(this);
        public BoundingBox BoundingBox => new BoundingBox(this);
        public bool Transform(Transform xform) { for (int i = 0; i < Count; i++) this[i] = xform * this[i]; return true; }
    }

    public partial struct Circle
    {
        public Circle(double radius) : this(Plane.WorldXY, radius) { }
        public Circle(Plane plane, double radius) { Plane = plane; Radius = radius; }
        public Circle(Plane plane, Point3d center, double radius) { plane.Origin = center; Plane = plane; Radius = radius; }
        public Circle(Point3d center, double radius) : this(new Plane(center, Vector3d.ZAxis), radius) { }
        public Circle(Point3d a, Point3d b, Point3d c) : this()
        {
            // circumscribed circle of a triangle
            var ab = b - a; var ac = c - a; var n = Vector3d.CrossProduct(ab, ac);
            double d = 2 * n.SquareLength;
            if (d <= 1e-20) { Plane = Plane.Unset; Radius = 0; return; }
            var center = a + (Vector3d.CrossProduct(n, ab) * ac.SquareLength + Vector3d.CrossProduct(ac, n) * ab.SquareLength) / d;
            Plane = new Plane(center, a - center, Vector3d.CrossProduct(n, a - center));
            Radius = center.DistanceTo(a);
        }
        public Plane Plane { get; set; }
        public double Radius { get; set; }
        public Point3d Center => Plane.Origin;
        public Vector3d Normal => Plane.ZAxis;
        public double Circumference => 2 * Math.PI * Radius;
        public bool IsValid => Plane.IsValid && Radius > 0;
        public Point3d PointAt(double t) => Plane.PointAt(Radius * Math.Cos(t), Radius * Math.Sin(t));
        public Vector3d TangentAt(double t) { var v = Plane.XAxis * -Math.Sin(t) + Plane.YAxis * Math.Cos(t); return v; }
        public bool ClosestParameter(Point3d testPoint, out double t)
        {
            Plane.ClosestParameter(testPoint, out double s, out double v);
            t = Math.Atan2(v, s);
            if (t < 0) t += 2 * Math.PI;
            return true;
        }
        public Point3d ClosestPoint(Point3d testPoint) { ClosestParameter(testPoint, out double t); return PointAt(t); }
        public bool Transform(Transform xform)
        {
            var p = Plane; p.Transform(xform);
            var r = (xform * Plane.XAxis).Length * Radius;
            Plane = p; Radius = r;
            return true;
        }
        /// <summary>
        /// ToNurbsCurve returns an ArcCurve in this stub, while RhinoCommon's Circle.ToNurbsCurve
        /// returns a NurbsCurve.
        /// </summary>
        public ArcCurve ToNurbsCurve() => new ArcCurve(this);
        public BoundingBox BoundingBox => new Arc(this, 2 * Math.PI).BoundingBox();
    }

    public partial struct Arc
    {
        public Arc(Circle circle, double angleRadians) : this(circle, new Interval(0, angleRadians)) { }
        public Arc(Circle circle, Interval angleIntervalRadians) { Plane = circle.Plane; Radius = circle.Radius; AngleDomain = angleIntervalRadians; }
        public Arc(Plane plane, double radius, double angleRadians) : this(new Circle(plane, radius), angleRadians) { }
        public Arc(Point3d startPoint, Point3d pointOnInterior, Point3d endPoint) : this()
        {
            var c = new Circle(startPoint, pointOnInterior, endPoint);
            if (!c.IsValid) { Plane = Plane.Unset; Radius = 0; AngleDomain = new Interval(0, 0); return; }
            c.ClosestParameter(pointOnInterior, out double tm);
            c.ClosestParameter(endPoint, out double te);
            // circle plane x axis points at the start point, so the start angle is 0
            if (tm > te) { var p = c.Plane; p.Flip(); p.XAxis = startPoint - p.Origin; p.XAxis = Unit(p.XAxis); p.YAxis = Vector3d.CrossProduct(p.ZAxis, p.XAxis); c.Plane = p; c.ClosestParameter(endPoint, out te); }
            Plane = c.Plane; Radius = c.Radius; AngleDomain = new Interval(0, te);
        }
        public Arc(Point3d pointA, Vector3d tangentA, Point3d pointB) : this()
        {
            var chord = pointB - pointA;
            var n = Vector3d.CrossProduct(tangentA, chord);
            if (n.IsTiny(1e-12)) { Plane = Plane.Unset; Radius = 0; AngleDomain = new Interval(0, 0); return; }
            var toCenter = Vector3d.CrossProduct(n, tangentA); toCenter.Unitize();
            double r = chord.SquareLength / (2 * (chord * toCenter));
            var center = pointA + toCenter * r;
            var x = pointA - center; var y = Vector3d.CrossProduct(n, x);
            var pl = new Plane(center, x, y);
            pl.ClosestParameter(pointB, out double s, out double t);
            double a = Math.Atan2(t, s); if (a <= 0) a += 2 * Math.PI;
            Plane = pl; Radius = Math.Abs(r); AngleDomain = new Interval(0, a);
        }
        private static Vector3d Unit(Vector3d v) { v.Unitize(); return v; }
        public Plane Plane { get; set; }
        public double Radius { get; set; }
        public Interval AngleDomain { get; set; }
        public double Angle => AngleDomain.Length;
        public Point3d Center => Plane.Origin;
        public double Length => Radius * Math.Abs(Angle);
        public bool IsValid => Plane.IsValid && Radius > 0 && Angle > 0 && Angle <= 2 * Math.PI + 1e-12;
        public bool IsCircle => Math.Abs(Angle - 2 * Math.PI) <= RhinoMath.ZeroTolerance;
        public Point3d EndPoint => PointAt(AngleDomain.T1);
        public Point3d PointAt(double t) => Plane.PointAt(Radius * Math.Cos(t), Radius * Math.Sin(t));
        public Vector3d TangentAt(double t) => Plane.XAxis * -Math.Sin(t) + Plane.YAxis * Math.Cos(t);
        public double ClosestParameter(Point3d testPoint)
        {
            Plane.ClosestParameter(testPoint, out double s, out double v);
            double a = Math.Atan2(v, s);
            while (a < AngleDomain.T0) a += 2 * Math.PI;
            while (a > AngleDomain.T0 + 2 * Math.PI) a -= 2 * Math.PI;
            if (a <= AngleDomain.T1) return a;
            // outside the sweep: the nearer end
            return PointAt(AngleDomain.T0).DistanceTo(testPoint) <= PointAt(AngleDomain.T1).DistanceTo(testPoint) ? AngleDomain.T0 : AngleDomain.T1;
        }
        public Point3d ClosestPoint(Point3d testPoint) => PointAt(ClosestParameter(testPoint));
        public bool Transform(Transform xform)
        {
            var c = new Circle(Plane, Radius); c.Transform(xform);
            Plane = c.Plane; Radius = c.Radius;
            return true;
        }
        public void Reverse()
        {
            var p = Plane; var end = EndPoint;
            var x = end - Center; x.Unitize();
            var y = Vector3d.CrossProduct(-p.ZAxis, x);
            Plane = new Plane(Center, x, y);
            AngleDomain = new Interval(0, Angle);
        }
        public BoundingBox BoundingBox()
        {
            var bb = Geometry.BoundingBox.Empty;
            int n = 64;
            for (int i = 0; i <= n; i++) bb.Union(PointAt(AngleDomain.ParameterAt(i / (double)n)));
            // extreme points along each world axis
            for (int k = 0; k < 3; k++)
            {
                double ax = Plane.XAxis[k], ay = Plane.YAxis[k];
                double a0 = Math.Atan2(ay, ax);
                for (int j = 0; j < 2; j++)
                {
                    double a = a0 + j * Math.PI;
                    while (a < AngleDomain.T0) a += 2 * Math.PI;
                    while (a > AngleDomain.T0 + 2 * Math.PI) a -= 2 * Math.PI;
                    if (a <= AngleDomain.T1) bb.Union(PointAt(a));
                }
            }
            return bb;
        }
        /// <summary>
        /// ToNurbsCurve returns an ArcCurve in this stub, while RhinoCommon's Arc.ToNurbsCurve
        /// returns a NurbsCurve.
        /// </summary>
        public ArcCurve ToNurbsCurve() => new ArcCurve(this);
    }
}

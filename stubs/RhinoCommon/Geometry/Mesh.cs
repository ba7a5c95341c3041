// Stand-in for RhinoCommon: meshes (vertex and face lists), extrusions, and area mass properties.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.DocObjects;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
    public struct MeshFace
    {
        public MeshFace(int a, int b, int c) : this(a, b, c, c) { }
        public MeshFace(int a, int b, int c, int d) { A = a; B = b; C = c; D = d; }
        public int A { get; set; }
        public int B { get; set; }
        public int C { get; set; }
        public int D { get; set; }
        public bool IsTriangle => C == D;
        public bool IsQuad => C != D;
    }

    public partial class Mesh : GeometryBase
    {
        public Mesh() { Vertices = new MeshVertexList(); Faces = new MeshFaceList(this); }
        public MeshVertexList Vertices { get; }
        public MeshFaceList Faces { get; }
        public override ObjectType ObjectType => ObjectType.Mesh;
        public override bool IsValid => Vertices.Count >= 3 && Faces.Count > 0 && Faces.All(f => new[] { f.A, f.B, f.C, f.D }.All(i => i >= 0 && i < Vertices.Count));
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Vertices.Points);
        public override bool Transform(Transform xform) { for (int i = 0; i < Vertices.Count; i++) Vertices.Points[i] = xform * Vertices.Points[i]; return true; }
        public override GeometryBase Duplicate()
        {
            var m = new Mesh();
            m.Vertices.Points.AddRange(Vertices.Points);
            foreach (var f in Faces) m.Faces.AddFace(f);
            return m;
        }
        public Mesh DuplicateMesh() => (Mesh)Duplicate();
        public void Append(Mesh other)
        {
            int off = Vertices.Count;
            Vertices.Points.AddRange(other.Vertices.Points);
            foreach (var f in other.Faces) Faces.AddFace(f.A + off, f.B + off, f.C + off, f.D + off);
        }
        /// <summary>The mesh's triangles (quads split along A-C).</summary>
        internal IEnumerable<(Point3d a, Point3d b, Point3d c)> Triangles()
        {
            foreach (var f in Faces)
            {
                yield return (Vertices.Points[f.A], Vertices.Points[f.B], Vertices.Points[f.C]);
                if (f.IsQuad) yield return (Vertices.Points[f.A], Vertices.Points[f.C], Vertices.Points[f.D]);
            }
        }
    }

    /// <summary>A profile curve swept along a straight path, optionally capped.</summary>
    public partial class Extrusion : Surface
    {
        internal Curve _profile;
        internal Vector3d _path;
        internal bool _capped;
        public Extrusion() { }
        public static Extrusion Create(Curve planarCurve, double height, bool cap)
        {
            if (planarCurve == null || !planarCurve.TryGetPlane(out Plane plane)) return null;
            var ext = new Extrusion { _profile = planarCurve.DuplicateCurve(), _path = plane.ZAxis * height, _capped = cap && planarCurve.IsClosed };
            ext._domU = planarCurve.Domain; ext._domV = new Interval(0, Math.Abs(height));
            return ext;
        }
        public override ObjectType ObjectType => ObjectType.Extrusion;
        public bool IsSolid => _capped;
        internal override Point3d EvaluateNatural(double su, double sv) => _profile.Evaluate(su) + _path * sv;
        internal override bool TransformShape(Transform xform) { _profile.Transform(xform); _path = xform * _path; return true; }
        internal override Surface CopyShape() => new Extrusion { _profile = _profile.DuplicateCurve(), _path = _path, _capped = _capped };
        public override bool IsValid => _profile != null && _profile.IsValid && !_path.IsTiny();
        public override Brep ToBrep() => ToBrep(false);
        /// <summary>
        /// splitKinkyFaces is ignored: one side face is always made per polycurve segment and none
        /// for kinks inside a segment, whereas RhinoCommon splits faces at profile kinks only when
        /// the flag is true.
        /// </summary>
        public Brep ToBrep(bool splitKinkyFaces)
        {
            var brep = new Brep();
            foreach (var seg in _profile is PolyCurve pc ? pc.Explode() : new[] { _profile })
            {
                var bottom = seg.DuplicateCurve(); var top = seg.DuplicateCurve(); top.Translate(_path);
                var ext = Create(bottom, 1, false); ext._path = _path; ext._domV = new Interval(0, _path.Length);
                // bottom, end side, top backwards, start side; the top edge runs along the profile as the bottom one does
                brep.AddRuledFace(ext, bottom, top, 1e-6);
            }
            if (_capped)
            {
                var b = _profile.DuplicateCurve(); b.Reverse();
                brep.AddPlanarFace(new[] { (IList<Curve>)new List<Curve> { b } });
                var t = _profile.DuplicateCurve(); t.Translate(_path);
                brep.AddPlanarFace(new[] { (IList<Curve>)new List<Curve> { t } });
            }
            return brep;
        }
    }

    public partial class AreaMassProperties : IDisposable
    {
        public double Area { get; private set; }
        public Point3d Centroid { get; private set; }
        public void Dispose() { }
        private static AreaMassProperties FromTriangles(IEnumerable<(Point3d a, Point3d b, Point3d c)> tris)
        {
            double area = 0; var c = Vector3d.Zero;
            foreach (var (a, b, p) in tris)
            {
                double ta = 0.5 * Vector3d.CrossProduct(b - a, p - a).Length;
                area += ta; c += ((Vector3d)a + (Vector3d)b + (Vector3d)p) * (ta / 3.0);
            }
            if (area <= 0) return null;
            return new AreaMassProperties { Area = area, Centroid = (Point3d)(c / area) };
        }
        private static AreaMassProperties Combine(IEnumerable<AreaMassProperties> parts)
        {
            var list = parts.ToList();
            if (list.Count == 0 || list.Any(p => p == null)) return null;
            double area = list.Sum(p => p.Area);
            if (area <= 0) return null;
            var c = Vector3d.Zero;
            foreach (var p in list) c += (Vector3d)p.Centroid * p.Area;
            return new AreaMassProperties { Area = area, Centroid = (Point3d)(c / area) };
        }
        public static AreaMassProperties Compute(Mesh mesh) => mesh == null || !mesh.IsValid ? null : FromTriangles(mesh.Triangles());
        public static AreaMassProperties Compute(Surface surface)
        {
            if (surface == null || !surface.IsValid) return null;
            if (surface is BrepFace face) return ComputeFace(face);
            if (surface is Extrusion ext) return Compute(ext.ToBrep());
            // Surfaces other than Brep faces and extrusions are measured on a fixed 48 by 48 grid
            // of triangles, so curved surfaces give an approximate area and centroid rather than
            // RhinoCommon's numerically integrated values.
            return FromTriangles(Grid(surface, 48));
        }
        public static AreaMassProperties Compute(Brep brep) => brep == null || !brep.IsValid ? null : Combine(brep._faces.Select(ComputeFace));
        /// <summary>The area enclosed by a closed planar curve.</summary>
        public static AreaMassProperties Compute(Curve closedPlanarCurve)
        {
            if (closedPlanarCurve == null || !closedPlanarCurve.IsClosed || !closedPlanarCurve.TryGetPlane(out Plane plane, 1e-6)) return null;
            // Curved boundaries are replaced by the polygon through their sample points, so the
            // area is approximate where RhinoCommon integrates the curve itself.
            var poly = closedPlanarCurve.SampleParameters().Select(s => closedPlanarCurve.Evaluate(s)).ToList();
            return PolygonWithHoles(plane, poly, new List<List<Point3d>>());
        }
        private static AreaMassProperties ComputeFace(BrepFace face)
        {
            var srf = face.UnderlyingSurface();
            if (srf.TryGetPlane(out Plane plane, 1e-9) && face._loops.Count > 0)
            {
                var loops = face._loops.Select(l => { var c = l.To3dCurve(); return c.SampleParameters().Select(s => c.Evaluate(s)).ToList(); }).ToList();
                return PolygonWithHoles(plane, loops[0], loops.Skip(1).ToList());
            }
            // a curved face is measured over its whole parameter rectangle (its trims are taken to run along it)
            return FromTriangles(Grid(srf, 48));
        }
        private static AreaMassProperties PolygonWithHoles(Plane plane, List<Point3d> outer, List<List<Point3d>> holes)
        {
            (double a, double cx, double cy) Signed(List<Point3d> pts)
            {
                double a = 0, cx = 0, cy = 0;
                for (int i = 0; i < pts.Count; i++)
                {
                    plane.ClosestParameter(pts[i], out double x0, out double y0);
                    plane.ClosestParameter(pts[(i + 1) % pts.Count], out double x1, out double y1);
                    double cr = x0 * y1 - x1 * y0;
                    a += cr; cx += (x0 + x1) * cr; cy += (y0 + y1) * cr;
                }
                return (a / 2, cx, cy);
            }
            var o = Signed(outer);
            double area = Math.Abs(o.a), sx = o.cx * Math.Sign(o.a), sy = o.cy * Math.Sign(o.a);
            foreach (var h in holes)
            {
                var r = Signed(h);
                area -= Math.Abs(r.a); sx -= r.cx * Math.Sign(r.a); sy -= r.cy * Math.Sign(r.a);
            }
            if (area <= 0) return null;
            return new AreaMassProperties { Area = area, Centroid = plane.PointAt(sx / (6 * area), sy / (6 * area)) };
        }
        internal static IEnumerable<(Point3d, Point3d, Point3d)> Grid(Surface s, int n)
        {
            for (int i = 0; i < n; i++)
                for (int j = 0; j < n; j++)
                {
                    Point3d a = s.EvaluateNormalized(i / (double)n, j / (double)n), b = s.EvaluateNormalized((i + 1) / (double)n, j / (double)n);
                    Point3d c = s.EvaluateNormalized((i + 1) / (double)n, (j + 1) / (double)n), d = s.EvaluateNormalized(i / (double)n, (j + 1) / (double)n);
                    yield return (a, b, c);
                    yield return (a, c, d);
                }
        }
    }
}

namespace Rhino.Geometry.Collections
{
    public class MeshVertexList : IEnumerable<Point3f>
    {
        /// <summary>
        /// Vertices are kept here as Point3d and rounded to float only when read through the
        /// indexer or enumerator, whereas RhinoCommon stores single precision vertices by default.
        /// </summary>
        internal readonly List<Point3d> Points = new List<Point3d>();
        public int Count => Points.Count;
        public int Add(double x, double y, double z) { Points.Add(new Point3d(x, y, z)); return Points.Count - 1; }
        public int Add(Point3d vertex) { Points.Add(vertex); return Points.Count - 1; }
        public void AddVertices(IEnumerable<Point3d> vertices) => Points.AddRange(vertices);
        public Point3d Point3dAt(int index) => Points[index];
        public Point3f this[int index] => new Point3f((float)Points[index].X, (float)Points[index].Y, (float)Points[index].Z);
        public IEnumerator<Point3f> GetEnumerator() { for (int i = 0; i < Points.Count; i++) yield return this[i]; }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class MeshFaceList : IEnumerable<MeshFace>
    {
        private readonly List<MeshFace> _faces = new List<MeshFace>();
        internal MeshFaceList(Mesh mesh) { }
        public int Count => _faces.Count;
        public MeshFace this[int index] => _faces[index];
        public int AddFace(MeshFace face) { _faces.Add(face); return _faces.Count - 1; }
        public int AddFace(int a, int b, int c) => AddFace(new MeshFace(a, b, c));
        public int AddFace(int a, int b, int c, int d) => AddFace(new MeshFace(a, b, c, d));
        /// <summary>
        /// Each quad is always split along its A-C diagonal, whereas RhinoCommon splits quads along
        /// the shorter diagonal.
        /// </summary>
        public bool ConvertQuadsToTriangles()
        {
            var res = new List<MeshFace>();
            foreach (var f in _faces)
            {
                if (f.IsTriangle) res.Add(f);
                else { res.Add(new MeshFace(f.A, f.B, f.C)); res.Add(new MeshFace(f.A, f.C, f.D)); }
            }
            _faces.Clear(); _faces.AddRange(res);
            return true;
        }
        public IEnumerator<MeshFace> GetEnumerator() => _faces.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

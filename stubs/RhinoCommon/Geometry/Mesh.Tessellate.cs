// Stand-in for RhinoCommon: constrained triangulation of points in a plane (Delaunay by Bowyer-Watson, then the
// boundary segments recovered by edge flips), keeping only the triangles inside the boundary loops.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public partial class Mesh
    {
        /// <summary>
        /// allowNewVertices is ignored, so the mesh only ever uses the given points; RhinoCommon
        /// may add vertices when the flag is true.
        /// </summary>
        public static Mesh CreateFromTessellation(IEnumerable<Point3d> points, IEnumerable<IEnumerable<Point3d>> edges, Plane plane, bool allowNewVertices)
        {
            var pts = points?.ToList();
            if (pts == null || pts.Count < 3 || !plane.IsValid) return null;
            var p = pts.Select(q => { plane.ClosestParameter(q, out double x, out double y); return (x, y); }).ToList();
            int n = p.Count;
            // the boundary segments, as indices of the given points
            var loops = new List<List<int>>();
            foreach (var loop in edges ?? new IEnumerable<Point3d>[0])
            {
                var idx = new List<int>();
                foreach (var q in loop)
                {
                    plane.ClosestParameter(q, out double x, out double y);
                    int k = Enumerable.Range(0, n).OrderBy(i => Dist(p[i], (x, y))).First();
                    if (Dist(p[k], (x, y)) > 1e-9) return null;
                    if (idx.Count == 0 || idx[idx.Count - 1] != k) idx.Add(k);
                }
                if (idx.Count > 1 && idx[0] == idx[idx.Count - 1]) idx.RemoveAt(idx.Count - 1);
                if (idx.Count >= 3) loops.Add(idx);
            }
            // Bowyer-Watson inside a large enclosing triangle
            double minX = p.Min(q => q.x), maxX = p.Max(q => q.x), minY = p.Min(q => q.y), maxY = p.Max(q => q.y);
            double m = Math.Max(maxX - minX, maxY - minY), cx = (minX + maxX) / 2, cy = (minY + maxY) / 2;
            if (m <= 0) return null;
            p.Add((cx - 20 * m, cy - 10 * m)); p.Add((cx + 20 * m, cy - 10 * m)); p.Add((cx, cy + 20 * m));
            var tris = new List<int[]> { new[] { n, n + 1, n + 2 } };
            for (int i = 0; i < n; i++)
            {
                var bad = tris.Where(t => InCircle(p[t[0]], p[t[1]], p[t[2]], p[i])).ToList();
                var rim = new List<(int, int)>();
                foreach (var t in bad)
                    for (int e = 0; e < 3; e++)
                    {
                        int a = t[e], b = t[(e + 1) % 3];
                        if (!bad.Any(o => o != t && Has(o, a) && Has(o, b))) rim.Add((a, b));
                    }
                tris.RemoveAll(bad.Contains);
                foreach (var (a, b) in rim) tris.Add(new[] { a, b, i });
            }
            // recover each boundary segment by flipping the edges that cross it
            foreach (var loop in loops)
                for (int e = 0; e < loop.Count; e++)
                {
                    int a = loop[e], b = loop[(e + 1) % loop.Count];
                    var queue = new Queue<(int, int)>();
                    foreach (var t in tris)
                        for (int k = 0; k < 3; k++)
                        {
                            int u = t[k], v = t[(k + 1) % 3];
                            if (u < v && Crosses(p, a, b, u, v)) queue.Enqueue((u, v));
                        }
                    int guard = 0;
                    while (queue.Count > 0)
                    {
                        if (++guard > 100000) return null;
                        var (u, v) = queue.Dequeue();
                        var pair = tris.Where(t => Has(t, u) && Has(t, v)).ToList();
                        if (pair.Count != 2) return null;
                        int w1 = pair[0].First(x => x != u && x != v), w2 = pair[1].First(x => x != u && x != v);
                        if (Orient(p[w1], p[w2], p[u]) * Orient(p[w1], p[w2], p[v]) >= 0) { queue.Enqueue((u, v)); continue; }
                        tris.Remove(pair[0]); tris.Remove(pair[1]);
                        tris.Add(Ccw(p, u, w1, w2)); tris.Add(Ccw(p, v, w1, w2));
                        if (Crosses(p, a, b, w1, w2)) queue.Enqueue((w1, w2));
                    }
                }
            var mesh = new Mesh();
            mesh.Vertices.AddVertices(pts);
            foreach (var t in tris)
            {
                if (t.Any(i => i >= n)) continue;
                var c = ((p[t[0]].x + p[t[1]].x + p[t[2]].x) / 3, (p[t[0]].y + p[t[1]].y + p[t[2]].y) / 3);
                if (loops.Count > 0 && !InsideLoops(p, loops, c)) continue;
                mesh.Faces.AddFace(t[0], t[1], t[2]);
            }
            return mesh.Faces.Count > 0 ? mesh : null;
        }

        private static double Dist((double x, double y) a, (double x, double y) b) => Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y));
        private static bool Has(int[] t, int i) => t[0] == i || t[1] == i || t[2] == i;
        private static double Orient((double x, double y) a, (double x, double y) b, (double x, double y) c) => (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
        private static int[] Ccw(List<(double x, double y)> p, int a, int b, int c) => Orient(p[a], p[b], p[c]) > 0 ? new[] { a, b, c } : new[] { a, c, b };
        private static bool Crosses(List<(double x, double y)> p, int a, int b, int u, int v) =>
            u != a && u != b && v != a && v != b
            && Orient(p[a], p[b], p[u]) * Orient(p[a], p[b], p[v]) < 0 && Orient(p[u], p[v], p[a]) * Orient(p[u], p[v], p[b]) < 0;
        private static bool InCircle((double x, double y) a, (double x, double y) b, (double x, double y) c, (double x, double y) d)
        {
            double ax = a.x - d.x, ay = a.y - d.y, bx = b.x - d.x, by = b.y - d.y, cx = c.x - d.x, cy = c.y - d.y;
            double det = (ax * ax + ay * ay) * (bx * cy - cx * by) - (bx * bx + by * by) * (ax * cy - cx * ay) + (cx * cx + cy * cy) * (ax * by - bx * ay);
            return Orient(a, b, c) > 0 ? det > 0 : det < 0;
        }
        private static bool InsideLoops(List<(double x, double y)> p, List<List<int>> loops, (double x, double y) q)
        {
            bool inside = false;
            foreach (var loop in loops)
                for (int i = 0, j = loop.Count - 1; i < loop.Count; j = i++)
                {
                    var a = p[loop[i]]; var b = p[loop[j]];
                    if ((a.y > q.y) != (b.y > q.y) && q.x < (b.x - a.x) * (q.y - a.y) / (b.y - a.y) + a.x) inside = !inside;
                }
            return inside;
        }
    }
}

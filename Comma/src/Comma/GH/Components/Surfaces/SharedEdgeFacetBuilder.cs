/*
 * Turns a Brep into flat facets whose boundaries match exactly where faces meet. Each edge is
 * sampled once into a polyline. Refinement continues until both the 3D curve and every trim's UV
 * image stay within half the chord tolerance. These stored samples become the boundary vertices of
 * every face using that edge. Planar faces become one polygon with holes; curved faces get a
 * constrained UV triangulation refined with interior points until edges and triangles sample
 * within tolerance. All edges are sampled before any face is built, because BuildLoop reads the
 * stored samples.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace Comma.GH.Components.Surfaces {
    internal sealed class SharedEdgeFacetBuilder {
        /// <summary>
        /// tolerance is the chord deviation limit for output facets. buildTolerance is the
        /// model-matching threshold used for linearity, planarity, edge/trim agreement and minimum
        /// point spacing.
        /// </summary>
        private readonly Brep brep; private readonly double tolerance; private readonly double buildTolerance; private readonly List<string> log;
        /// <summary>
        /// These budgets turn runaway refinement into exceptions. UVEpsilon is measured in
        /// normalized UV, where each face domain spans 0 to 1.
        /// </summary>
        private const int MaxEdgeSegments = 4096; private const int MaxFacePoints = 12000; private const int MaxFacets = 50000; private const double UVEpsilon = 2e-7;
        /// <summary>
        /// Holds the sampled polyline for each edge index, filled by the first half of Build and
        /// read by BuildLoop. Its first and last samples are the edge's vertex locations.
        /// </summary>
        private readonly Dictionary<int, List<Sample>> edges = new Dictionary<int, List<Sample>>();
        internal SharedEdgeFacetBuilder(Brep brep, double tolerance, double buildTolerance, List<string> log) { this.brep = brep; this.tolerance = tolerance; this.buildTolerance = buildTolerance; this.log = log; }
        /// <summary>
        /// Outer and each Inner ring are open point lists, because the first point is not repeated.
        /// They are reversed when the face orientation is reversed.
        /// </summary>
        internal sealed class Facet { public List<Point3d> Outer; public List<List<Point3d>> Inner = new List<List<Point3d>>(); }
        private sealed class Sample { public double T; public Point3d Point; }
        /// <summary>
        /// UV is in normalized face parameters. For boundary vertices, Point is the shared edge
        /// sample rather than a fresh surface evaluation.
        /// </summary>
        private sealed class Vertex { public Point3d UV; public Point3d Point; }
        private struct Side : IEquatable<Side> {
            /// <summary>
            /// This is an undirected segment between vertex indices. Storing the smaller index
            /// first makes Side(5, 3) equal Side(3, 5), so both adjacent triangles count the same
            /// key.
            /// </summary>
            public int A, B; public Side(int a, int b) { A = Math.Min(a, b); B = Math.Max(a, b); }
            public bool Equals(Side other) => A == other.A && B == other.B; public override bool Equals(object other) => other is Side && Equals((Side)other); public override int GetHashCode() => A * 397 ^ B;
        }
        internal List<Facet> Build() {
            var trims = new Dictionary<int, List<BrepTrim>>();
            // Only edges used by at least one trim are sampled. Every trim of an edge takes part
            // in its error test, so all adjacent faces accept the same samples.
            foreach (BrepTrim trim in brep.Trims) if (trim.Edge != null) { if (!trims.ContainsKey(trim.Edge.EdgeIndex)) trims[trim.Edge.EdgeIndex] = new List<BrepTrim>(); trims[trim.Edge.EdgeIndex].Add(trim); }
            foreach (BrepEdge edge in brep.Edges) if (trims.ContainsKey(edge.EdgeIndex)) {
                var output = new List<Sample> { At(edge, edge.Domain.Min) };
                var parameters = new SortedSet<double> { edge.Domain.Min, edge.Domain.Max };
                // Curved edges start with four intervals, so a single end-to-end chord is never
                // tested alone. Linear edges start with one interval.
                int baseCount = edge.IsLinear(buildTolerance) ? 1 : 4; for (int i = 1; i < baseCount; i++) parameters.Add(edge.Domain.ParameterAt((double)i / baseCount));
                // Span boundaries inside the domain are added as extra starting breaks. The sorted
                // set drops any that coincide with the ends or quarter points.
                for (int i = 0; i < edge.SpanCount; i++) { var span = edge.SpanDomain(i); if (edge.Domain.IncludesParameter(span.Min)) parameters.Add(span.Min); if (edge.Domain.IncludesParameter(span.Max)) parameters.Add(span.Max); }
                var values = parameters.ToArray();
                // Each accepted interval appends only its end sample, so after the first sample
                // the output grows as a continuous polyline.
                for (int i = 1; i < values.Length; i++) RefineEdge(edge, trims[edge.EdgeIndex], At(edge, values[i - 1]), At(edge, values[i]), output, 0);
                for (int i = 1; i + 1 < output.Count; i++) { var a = output[i - 1]; var m = output[i]; var b = output[i + 1];
                    // A middle sample is dropped when it lies closer than twice buildTolerance to
                    // a neighbour, the chord skipping it still passes the edge error test, and it
                    // lies within half tolerance of that chord. With buildTolerance 0.01, a sample
                    // 0.015 from its predecessor is a candidate. After a removal, i steps back so
                    // the new triple is checked again; the first and last samples always stay.
                    if (Math.Min(a.Point.DistanceTo(m.Point), m.Point.DistanceTo(b.Point)) < buildTolerance * 2 && EdgeError(edge, trims[edge.EdgeIndex], a, b) <= tolerance * .5 &&
                        SegmentDistance(m.Point, a.Point, b.Point) <= tolerance * .5) { output.RemoveAt(i); i = Math.Max(0, i - 2); } }
                edges.Add(edge.EdgeIndex, output);
            }
            log.Add("Shared edges: " + edges.Count + ", " + edges.Values.Sum(x => x.Count - 1) + " chord segments.");
            var result = new List<Facet>();
            foreach (BrepFace face in brep.Faces) {
                var vertices = new List<Vertex>(); var loops = new List<List<int>>();
                if (face.OuterLoop == null) throw new InvalidOperationException("Face has no outer loop.");
                // The outer loop is always loops[0], and the planar branch relies on that order.
                // All loops of one face index into the same vertices list.
                loops.Add(BuildLoop(face, face.OuterLoop, vertices));
                foreach (BrepLoop loop in face.Loops) {
                    if (loop.LoopType == BrepLoopType.Inner) loops.Add(BuildLoop(face, loop, vertices));
                    else if (loop != face.OuterLoop && loop.LoopType != BrepLoopType.Outer) throw new InvalidOperationException("Unsupported trim loop on face #" + face.FaceIndex + ".");
                }
                // Planar faces keep the shared boundary samples as polygon rings without interior
                // points, so chord error is only controlled along their edges.
                if (face.IsPlanar(buildTolerance)) {
                    var facet = new Facet { Outer = WorldLoop(loops[0], vertices, face.OrientationIsReversed) };
                    for (int i = 1; i < loops.Count; i++) facet.Inner.Add(WorldLoop(loops[i], vertices, face.OrientationIsReversed)); result.Add(facet);
                    log.Add("Face #" + face.FaceIndex + ": planar, shared boundary.");
                } else {
                    var f = TriangulateFace(face, vertices, loops); result.AddRange(f); log.Add("Face #" + face.FaceIndex + ": shared boundary, " + f.Count + " flat triangles.");
                }
                // The facet budget is counted across all faces processed so far, not per face.
                if (result.Count > MaxFacets) throw new InvalidOperationException("Shared-edge facet budget exceeded; increase chord tolerance.");
            }
            return result;
        }
        /// <summary>
        /// At the domain ends, the topological vertex locations replace curve evaluations, so edges
        /// meeting at a vertex produce identical end points.
        /// </summary>
        private Sample At(BrepEdge edge, double t) { Point3d p = edge.PointAt(t); if (t == edge.Domain.Min) p = edge.StartVertex.Location; if (t == edge.Domain.Max) p = edge.EndVertex.Location; return new Sample { T = t, Point = p }; }
        /// <summary>
        /// Maps an edge parameter to the trim's own parameter. The point returned is in the face's
        /// raw, unnormalized UV.
        /// </summary>
        private Point3d TrimUV(BrepTrim trim, double t) { double s; if (!trim.GetTrimParameter(t, out s)) throw new InvalidOperationException("Cannot map edge #" + trim.Edge.EdgeIndex + " to trim #" + trim.TrimIndex + "."); return trim.PointAt(s); }
        private double EdgeError(BrepEdge edge, List<BrepTrim> trims, Sample a, Sample b) {
            double error = 0;
            // The error is the larger of two measures. The first is the curve's distance from the
            // chord at 1/4, 1/2 and 3/4. The second is, per trim, the gap between the surface at
            // linearly interpolated UV and the matching chord point, which bounds what a straight
            // UV segment on each adjacent face yields.
            foreach (double f in new[] { .25, .5, .75 }) { Point3d p = edge.PointAt(a.T + (b.T - a.T) * f); error = Math.Max(error, SegmentDistance(p, a.Point, b.Point)); }
            foreach (BrepTrim trim in trims) {
                Point3d ta = TrimUV(trim, a.T), tb = TrimUV(trim, b.T);
                foreach (double f in new[] { .25, .5, .75 }) { Point3d t = Mix(ta, tb, f); Point3d p = trim.Face.PointAt(t.X, t.Y); error = Math.Max(error, p.DistanceTo(Mix(a.Point, b.Point, f))); }
            }
            return error;
        }
        private void RefineEdge(BrepEdge edge, List<BrepTrim> trims, Sample a, Sample b, List<Sample> output, int depth) {
            // The interval is bisected by parameter until it passes half tolerance. Depth 18
            // allows at most 2^18 pieces per starting interval, and the segment count usually
            // stops long edges sooner.
            if (EdgeError(edge, trims, a, b) > tolerance * .5) { if (depth >= 18 || output.Count >= MaxEdgeSegments) throw new InvalidOperationException("Edge #" + edge.EdgeIndex + " exceeds subdivision budget; increase chord tolerance."); Sample mid = At(edge, (a.T + b.T) * .5); RefineEdge(edge, trims, a, mid, output, depth + 1); RefineEdge(edge, trims, mid, b, output, depth + 1); return; }
            if (output.Count > MaxEdgeSegments) throw new InvalidOperationException("Edge subdivision budget exceeded."); output.Add(b);
        }
        private List<int> BuildLoop(BrepFace face, BrepLoop loop, List<Vertex> vertices) {
            var samples = new List<Vertex>();
            foreach (BrepTrim trim in loop.Trims) {
                if (trim.Edge == null) {
                    if (trim.TrimType != BrepTrimType.Singular) throw new InvalidOperationException("Unsupported edgeless trim on face #" + face.FaceIndex + ".");
                    // A singular trim collapses to one 3D point, so its five UV samples all take
                    // the trim start vertex location. The UV spread keeps the loop a real polygon
                    // in parameter space, and the zero-area triangles this creates are skipped
                    // when facets are emitted.
                    for (int i = 0; i <= 4; i++) { Point3d t = trim.PointAt(trim.Domain.ParameterAt(i / 4.0)); samples.Add(new Vertex { UV = Normalize(face, t), Point = trim.StartVertex.Location }); }
                    continue;
                }
                // On reversed trims the edge samples are walked backwards, so the loop stays
                // consecutive in trim direction.
                IEnumerable<Sample> edgeSamples = edges[trim.Edge.EdgeIndex]; if (trim.IsReversed()) edgeSamples = edgeSamples.Reverse();
                // Each boundary vertex keeps the edge sample's 3D point, which is why neighbouring
                // faces share exact boundary positions. Any surface gap larger than buildTolerance
                // aborts the build.
                foreach (Sample sample in edgeSamples) { Point3d t = TrimUV(trim, sample.T); if (face.PointAt(t.X, t.Y).DistanceTo(sample.Point) > buildTolerance) throw new InvalidOperationException("Edge/trim mismatch exceeds build tolerance on face #" + face.FaceIndex + "."); samples.Add(new Vertex { UV = Normalize(face, t), Point = sample.Point }); }
            }
            var result = new List<int>();
            // Adjacent trims share an end point, so consecutive UV duplicates collapse. A vertex
            // is appended to vertices only when it is kept.
            foreach (Vertex v in samples) if (result.Count == 0 || vertices[result[result.Count - 1]].UV.DistanceTo(v.UV) >= 1e-10) { result.Add(vertices.Count); vertices.Add(v); }
            // The closing sample duplicates the first one. Because it was the last vertex
            // appended, removing the tail of vertices keeps every index valid.
            if (result.Count > 1 && vertices[result[0]].UV.DistanceTo(vertices[result[result.Count - 1]].UV) < 1e-10) { vertices.RemoveAt(vertices.Count - 1); result.RemoveAt(result.Count - 1); }
            if (result.Count < 3) throw new InvalidOperationException("Degenerate UV loop on face #" + face.FaceIndex + ".");
            return result;
        }
        private List<Facet> TriangulateFace(BrepFace face, List<Vertex> vertices, List<List<int>> loops) {
            var locked = new HashSet<Side>();
            // Every loop segment is locked. The triangulation must use each locked segment exactly
            // once and may never split it.
            foreach (List<int> loop in loops) for (int i = 0; i < loop.Count; i++) locked.Add(new Side(loop[i], loop[(i + 1) % loop.Count]));
            // Seeds interior points on a 3 by 3 grid at quarter positions of normalized UV. Points
            // outside the loops or near the boundary are skipped.
            for (int i = 1; i < 4; i++) for (int j = 1; j < 4; j++) { Point3d p = new Point3d(i / 4.0, j / 4.0, 0); if (Inside(p, loops, vertices) && BoundaryDistance(p, locked, vertices) > UVEpsilon * 4) AddInterior(face, vertices, p); }
            for (int pass = 0; pass < 14; pass++) {
                if (vertices.Count > MaxFacePoints) throw new InvalidOperationException("Face #" + face.FaceIndex + " exceeds refinement budget.");
                // seen makes each shared triangle side get tested only once per pass.
                List<int[]> faces = Tessellate(vertices, loops, locked); var add = new List<Point3d>(); var seen = new HashSet<Side>(); double sampled = 0;
                foreach (int[] f in faces) {
                    for (int i = 0; i < 3; i++) { Side side = new Side(f[i], f[(i + 1) % 3]); if (!seen.Add(side)) continue;
                        // Edge deviation is the distance between the surface at 1/4, 1/2 and 3/4
                        // along the UV segment and the straight 3D segment.
                        Vertex a = vertices[side.A], b = vertices[side.B]; double e = 0; foreach (double t in new[] { .25, .5, .75 }) e = Math.Max(e, Evaluate(face, Mix(a.UV, b.UV, t)).DistanceTo(Mix(a.Point, b.Point, t)));
                        // Locked sides cannot take midpoints, because neighbouring faces must keep
                        // the same boundary. A locked side over tolerance therefore aborts.
                        sampled = Math.Max(sampled, e); if (e > tolerance) { if (locked.Contains(side)) throw new InvalidOperationException("Locked boundary failed tolerance on face #" + face.FaceIndex + "."); add.Add(Mix(a.UV, b.UV, .5)); } }
                    Vertex va = vertices[f[0]], vb = vertices[f[1]], vc = vertices[f[2]];
                    // Each triangle is probed at its centroid and three points weighted towards
                    // each corner. A failing probe becomes a candidate interior point.
                    foreach (double[] w in new[] { new[] { 1.0/3, 1.0/3, 1.0/3 }, new[] { .6, .2, .2 }, new[] { .2, .6, .2 }, new[] { .2, .2, .6 } }) { Point3d uv = Weighted(va.UV, vb.UV, vc.UV, w); double e = Evaluate(face, uv).DistanceTo(Weighted(va.Point, vb.Point, vc.Point, w)); sampled = Math.Max(sampled, e); if (e > tolerance) add.Add(uv); }
                }
                // A pass with no candidates ends the refinement. Triangles with near-zero 3D area
                // are skipped here, such as those at singular trims.
                if (add.Count == 0) { log.Add("Face #" + face.FaceIndex + ": sampled deviation " + sampled.ToString("0.######") + "."); var result = new List<Facet>(); foreach (int[] f in faces) { var pts = f.Select(id => vertices[id].Point).ToList(); if (Vector3d.CrossProduct(pts[1] - pts[0], pts[2] - pts[0]).Length <= 1e-14) continue; if (face.OrientationIsReversed) pts.Reverse(); result.Add(new Facet { Outer = pts }); } return result; }
                // Candidates are filtered by boundary distance and by AddInterior's spacing rules.
                // Because of this, a pass can add fewer points than it requested.
                int old = vertices.Count; foreach (Point3d p in add) if (BoundaryDistance(p, locked, vertices) > UVEpsilon * 4) AddInterior(face, vertices, p);
                // If every candidate was rejected, the next pass would repeat the same
                // triangulation, so the method stops here.
                if (vertices.Count == old) throw new InvalidOperationException("UV resolution prevents further refinement on face #" + face.FaceIndex + ".");
            }
            // Reached only after 14 passes that each added points but never passed every probe.
            throw new InvalidOperationException("Face #" + face.FaceIndex + " did not converge to chord tolerance.");
        }
        private List<int[]> Tessellate(List<Vertex> vertices, List<List<int>> loops, HashSet<Side> locked) {
            // Each loop is closed by repeating its first UV point for the mesher.
            var loopPoints = loops.Select(loop => loop.Concat(new[] { loop[0] }).Select(id => vertices[id].UV).ToArray()).ToArray();
            using (var mesh = Mesh.CreateFromTessellation(vertices.Select(v => v.UV), loopPoints, Plane.WorldXY, false)) {
                if (mesh == null) throw new InvalidOperationException("Constrained UV triangulation failed.");
                mesh.Faces.ConvertQuadsToTriangles();
                var map = new int[mesh.Vertices.Count];
                for (int i = 0; i < map.Length; i++) {
                    // Every mesh vertex must map back to an existing vertex within UVEpsilon. A
                    // vertex the mesher created itself therefore aborts.
                    Point3d p = mesh.Vertices.Point3dAt(i); int found = -1; double best = UVEpsilon;
                    for (int j = 0; j < vertices.Count; j++) { double d = p.DistanceTo(vertices[j].UV); if (d < best) { found = j; best = d; } }
                    if (found < 0) throw new InvalidOperationException("Mesher inserted a vertex despite locked boundary constraints."); map[i] = found;
                }
                var faces = new List<int[]>(); var count = new Dictionary<Side, int>();
                foreach (MeshFace face in mesh.Faces) {
                    int a = map[face.A], b = map[face.B], c = map[face.C];
                    if (a == b || b == c || a == c) throw new InvalidOperationException("UV vertices collapsed during tessellation.");
                    // The centroid test drops triangles inside holes or outside concave parts of
                    // the outer loop.
                    if (!Inside(Weighted(vertices[a].UV, vertices[b].UV, vertices[c].UV, new[] { 1.0/3, 1.0/3, 1.0/3 }), loops, vertices)) continue;
                    // The negative orientation is swapped so every triangle is counter-clockwise
                    // in UV.
                    if (Cross(vertices[a].UV, vertices[b].UV, vertices[c].UV) < 0) { int t = b; b = c; c = t; }
                    faces.Add(new[] { a, b, c }); foreach (Side s in new[] { new Side(a, b), new Side(b, c), new Side(c, a) }) count[s] = count.ContainsKey(s) ? count[s] + 1 : 1;
                }
                // Each locked side must occur exactly once, otherwise a boundary segment was split
                // or lost.
                foreach (Side s in locked) if (!count.ContainsKey(s) || count[s] != 1) throw new InvalidOperationException("UV triangulation did not preserve every shared boundary segment.");
                // Each non-locked side must be shared by exactly two triangles, which gives a
                // conforming mesh with no cracks or T-junctions.
                foreach (KeyValuePair<Side, int> pair in count) if (pair.Value != (locked.Contains(pair.Key) ? 1 : 2)) throw new InvalidOperationException("Nonconforming UV triangulation.");
                return faces;
            }
        }
        private void AddInterior(BrepFace face, List<Vertex> vertices, Point3d uv) {
            // Spacing is the larger of twice buildTolerance and 5% of tolerance. With 0.001 and
            // 0.1 this gives max(0.002, 0.005) = 0.005.
            Point3d point = Evaluate(face, uv); double minimumSpacing = Math.Max(buildTolerance * 2, tolerance * .05);
            if (vertices.Any(v => v.UV.DistanceTo(uv) < 4e-7 || v.Point.DistanceTo(point) < minimumSpacing)) return;
            vertices.Add(new Vertex { UV = uv, Point = point });
        }
        private static List<Point3d> WorldLoop(List<int> loop, List<Vertex> vertices, bool reverse) { var p = loop.Select(i => vertices[i].Point).ToList(); if (reverse) p.Reverse(); return p; }
        /// <summary>
        /// Maps raw UV into 0..1 per direction. With u domain [2, 6], u = 3 becomes 0.25.
        /// </summary>
        private static Point3d Normalize(BrepFace face, Point3d uv) { return new Point3d(face.Domain(0).NormalizedParameterAt(uv.X), face.Domain(1).NormalizedParameterAt(uv.Y), 0); }
        private static Point3d Evaluate(BrepFace face, Point3d uv) { return face.PointAt(face.Domain(0).ParameterAt(uv.X), face.Domain(1).ParameterAt(uv.Y)); }
        /// <summary>
        /// This is an even-odd ray test over all loops together. A point inside a hole crosses the
        /// outer and hole rings, so it counts as outside.
        /// </summary>
        private static bool Inside(Point3d p, List<List<int>> loops, List<Vertex> vertices) { bool inside = false; foreach (List<int> loop in loops) for (int i = 0, j = loop.Count - 1; i < loop.Count; j = i++) { Point3d a = vertices[loop[i]].UV, b = vertices[loop[j]].UV; if ((a.Y > p.Y) != (b.Y > p.Y) && p.X < (b.X - a.X) * (p.Y - a.Y) / (b.Y - a.Y) + a.X) inside = !inside; } return inside; }
        private static double BoundaryDistance(Point3d p, HashSet<Side> locked, List<Vertex> vertices) { double best = double.MaxValue; foreach (Side s in locked) best = Math.Min(best, SegmentDistance(p, vertices[s.A].UV, vertices[s.B].UV)); return best; }
        /// <summary>
        /// Projects onto the segment and clamps to its ends. A zero-length segment measures the
        /// distance to a.
        /// </summary>
        private static double SegmentDistance(Point3d p, Point3d a, Point3d b) { Vector3d v = b - a; double t = v.SquareLength == 0 ? 0 : Math.Max(0, Math.Min(1, (p - a) * v / v.SquareLength)); return p.DistanceTo(a + t * v); }
        private static Point3d Mix(Point3d a, Point3d b, double f) { return a + f * (b - a); }
        private static Point3d Weighted(Point3d a, Point3d b, Point3d c, double[] w) { return new Point3d(a.X * w[0] + b.X * w[1] + c.X * w[2], a.Y * w[0] + b.Y * w[1] + c.Y * w[2], a.Z * w[0] + b.Z * w[1] + c.Z * w[2]); }
        /// <summary>
        /// Returns the z of the 2D cross product, which is positive when a, b, c turn
        /// counter-clockwise in UV.
        /// </summary>
        private static double Cross(Point3d a, Point3d b, Point3d c) { return (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X); }
    }
}

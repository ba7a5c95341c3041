using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Comma.GH.Components.Surfaces
{
    // Converts a Brep with curved faces into a flat-faced equivalent. Planar faces whose edges are lines or
    // circular arcs, and cylinder/cone faces bounded by exactly 2 rail arcs + connecting edges, are CHORD-
    // subdivided: each arc is split into enough straight steps that the straight-chord deviation from the
    // true arc stays within ChordToleranceMM. If any face fails those checks, the whole Brep is handed to
    // the shared-boundary tessellator instead.
    public class SimplifyBrepByChordComponent : GH_Component
    {
        private const double DefaultChordToleranceMM = 1.0;
        private const int MaxSegmentsPerArc = 360; // hard cap: tiny radius with large tolerance can't explode segment count
        private const double BrepBuildToleranceMM = 0.01; // for Rhino Brep construction (Tekla's own tolerance is separate)
        private const double SurfaceFitTolerance = 0.01; // tolerance for detecting planar/cylindrical faces and arcs
        private class TrimPlan { public int EdgeIndex; public bool IsArc; public bool Reversed; }
        private class FaceTask
        {
            public int FaceIndex;
            public bool Planar;
            public System.Collections.Generic.List<TrimPlan> Outer;
            public System.Collections.Generic.List<System.Collections.Generic.List<TrimPlan>> Inner = new System.Collections.Generic.List<System.Collections.Generic.List<TrimPlan>>();
        }
        // A flat facet: an outer polygon of corner points plus optional hole polygons.
        private class FlatFacet { public System.Collections.Generic.List<Point3d> Outer; public System.Collections.Generic.List<System.Collections.Generic.List<Point3d>> Inner = new System.Collections.Generic.List<System.Collections.Generic.List<Point3d>>(); }

        public SimplifyBrepByChordComponent()
          : base("Simplify Brep By Chord",
                 "SimplifyChord",
                 "Rebuilds a Brep with every curved face chord-subdivided into flat facets, joined back into a single flat-faced Brep. " +
                 "Feed the output into a Tekla-facing component such as Create Shape Plus.",
                 "Comma", "Tekla Shape")
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBrepParameter("Geometry", "G", "Breps to simplify", GH_ParamAccess.list);
            pManager.AddNumberParameter("ChordToleranceMM", "T", "Target chord deviation in model units (expected mm). General curved faces use sampled edge/interior checks, not a certified global bound. <= 0 uses the default (1mm).", GH_ParamAccess.item, DefaultChordToleranceMM);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddBrepParameter("Simplified", "S", "Flattened Breps, same order/count as Geometry. An item that could not be processed at all comes back as null - check Log.", GH_ParamAccess.list);
            pManager.AddTextParameter("Log", "L", "Per-item diagnostics, including EXACT vs SHARED processing and sampled deviations.", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var breps = new List<Brep>();
            double tol = DefaultChordToleranceMM;
            // If the list input has no data, the component returns before writing any output.
            if (!DA.GetDataList(0, breps)) return;
            DA.GetData(1, ref tol);

            var log = new List<string>();
            var output = new List<Brep>();

            if (breps == null || breps.Count == 0)
            {
                log.Add("No geometry supplied.");
                DA.SetDataList(0, output); DA.SetDataList(1, log); return;
            }
            // NaN or infinity stops the whole run without writing either output. Zero or negative
            // values fall back to the default below.
            if (double.IsNaN(tol) || double.IsInfinity(tol))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Chord tolerance must be finite.");
                return;
            }
            double chordToleranceMM = tol > 0 ? tol : DefaultChordToleranceMM;

            for (int i = 0; i < breps.Count; i++)
            {
                Brep original = breps[i];
                if (original == null || !original.IsValid)
                {
                    log.Add("[" + i + "] Skipped: null or invalid Brep.");
                    // A null output is added for every skipped or failed item, so Simplified stays
                    // index-aligned with Geometry.
                    output.Add(null);
                    continue;
                }
                try
                {
                    // Analysis runs on a copy, so the caller's Brep is never touched, and the
                    // using block disposes the copy on every path, including continue and
                    // exceptions.
                    using (Brep src = original.DuplicateBrep())
                    {
                        string failureReason;
                        var facets = BuildFlatFacets(src, chordToleranceMM, log, i, out failureReason);
                        if (facets == null)
                        {
                            log.Add("[" + i + "] skipped: " + failureReason);
                            output.Add(null);
                            continue;
                        }
                        if (facets.Count == 0)
                        {
                            log.Add("[" + i + "] skipped: no usable faces.");
                            output.Add(null);
                            continue;
                        }

                        var result = BuildBrepFromFacets(facets, BrepBuildToleranceMM, log, i);
                        if (result == null)
                        {
                            log.Add("[" + i + "] FAILED: could not rebuild a Brep from the generated facets.");
                            output.Add(null);
                            continue;
                        }
                        // A solid input must stay solid. An open input is accepted whether or not
                        // the result closes.
                        if (!result.IsValid || (original.IsSolid && !result.IsSolid))
                        {
                            result.Dispose();
                            log.Add("[" + i + "] FAILED: rebuilt Brep is invalid or did not preserve input solid closure.");
                            output.Add(null);
                            continue;
                        }

                        // This makes sure a closed result has outward-facing normals after the
                        // join.
                        if (result.SolidOrientation == BrepSolidOrientation.Inward) result.Flip();
                        log.Add("[" + i + "] Simplified (" + facets.Count + " facets, chord tol " + chordToleranceMM.ToString("0.###") + "mm).");
                        output.Add(result);
                    }
                }
                catch (Exception ex)
                {
                    log.Add("[" + i + "] FAILED: " + ex.Message);
                    output.Add(null);
                }
            }

            DA.SetDataList(0, output);
            DA.SetDataList(1, log);
        }

        private List<FlatFacet> BuildFlatFacets(Brep brep, double chordToleranceMM, List<string> log, int itemIndex, out string failureReason)
        {
            failureReason = null;

            // 1. Analyze every edge once.
            //    edgeSupported: straight line OR true Arc - anything else is a free-form edge.
            //    edgeSegments: ONLY meaningful for true-arc edges - how many equal straight steps to divide it into.
            var edgeIsArc = new Dictionary<int, bool>();
            var edgeSupported = new Dictionary<int, bool>();
            var edgeSegments = new Dictionary<int, int>();
            var edgeClosed = new Dictionary<int, bool>();
            foreach (var edge in brep.Edges)
            {
                int eIdx = edge.EdgeIndex;
                edgeClosed[eIdx] = edge.IsClosed;
                if (edge.IsLinear(SurfaceFitTolerance))
                {
                    edgeIsArc[eIdx] = false;
                    edgeSupported[eIdx] = true;
                    continue;
                }
                Arc arc;
                if (edge.TryGetArc(out arc, SurfaceFitTolerance)) { edgeIsArc[eIdx] = true; edgeSupported[eIdx] = true; edgeSegments[eIdx] = SegmentsForArc(arc, chordToleranceMM, log, itemIndex); continue; }
                edgeIsArc[eIdx] = false;
                edgeSupported[eIdx] = false;
            }

            // 2. Split faces: planar + curved strips (bounded by arcs+lines only) are EXACT faces; any face that fails
            //    these checks is recorded, and then the whole Brep is handled by the shared-boundary tessellator.
            var exactTasks = new List<FaceTask>();
            var sharedEdgeFaceIndexes = new List<int>();
            for (int fi = 0; fi < brep.Faces.Count; fi++)
            {
                BrepFace face = brep.Faces[fi];
                string skipReason;
                FaceTask task;
                if (!TryBuildExactFaceTask(face, fi, edgeIsArc, edgeSupported, edgeSegments, out skipReason, out task))
                {
                    sharedEdgeFaceIndexes.Add(fi);
                    log.Add("[" + itemIndex + "] face #" + fi + " -> shared-boundary tessellation (" + skipReason + ").");
                    continue;
                }
                exactTasks.Add(task);
            }

            // A single face that cannot be handled exactly sends the whole Brep down the shared
            // path. Mixing exact facets with tessellated ones could place different sample points
            // on an edge the two kinds of face share, and the join would then fail.
            if (sharedEdgeFaceIndexes.Count > 0)
            {
                var sharedWarnings = new List<string>();
                List<FlatFacet> sharedResult;
                try
                {
                    var builder = new SharedEdgeFacetBuilder(brep, chordToleranceMM, SurfaceFitTolerance, sharedWarnings);
                    sharedResult = builder.Build().Select(f => new FlatFacet { Outer = f.Outer, Inner = f.Inner }).ToList();
                }
                catch (InvalidOperationException ex)
                {
                    failureReason = "Shared-boundary tessellation: " + ex.Message;
                    return null;
                }
                finally
                {
                    // Warnings are copied to the log whether the shared build succeeds or throws.
                    foreach (string w in sharedWarnings) log.Add("[" + itemIndex + "] " + w);
                }
                // Exact tasks are dropped on this path. The shared builder works on the whole
                // Brep, so nothing from steps 3 and 4 is used.
                return sharedResult;
            }

            // A later strip can raise a rail it shares with an earlier strip, leaving the earlier
            // strip's two rails unequal, so every strip's rails are matched again until none changes.
            for (bool raised = true; raised; )
            {
                raised = false;
                foreach (var rails in exactTasks.Where(t => !t.Planar).Select(t => t.Outer.Where(r => r.IsArc).ToList()))
                {
                    int sharedSegments = Math.Max(edgeSegments[rails[0].EdgeIndex], edgeSegments[rails[1].EdgeIndex]);
                    foreach (var rail in rails)
                        if (edgeSegments[rail.EdgeIndex] < sharedSegments) { edgeSegments[rail.EdgeIndex] = sharedSegments; raised = true; }
                }
            }

            // 3. Sample every supported edge once: lines keep their two end points, arcs are divided by their segment count.
            //    Shared by both the planar face class and the curved strip class below.
            var edgePoints = new Dictionary<int, Point3d[]>();
            foreach (var edge in brep.Edges)
            {
                int eIdx = edge.EdgeIndex;
                bool supported;
                if (!edgeSupported.TryGetValue(eIdx, out supported) || !supported) continue;
                if (!edgeIsArc[eIdx])
                {
                    edgePoints[eIdx] = new[] { edge.PointAtStart, edge.PointAtEnd };
                    continue;
                }
                Point3d[] sampled;
                // Passing true includes both end points, so an arc split into n steps yields n+1
                // points. WalkLoopAsPolygon depends on this when it drops the last point.
                edge.DivideByCount(edgeSegments[eIdx], true, out sampled);
                edgePoints[eIdx] = sampled;
            }

            // 4. Build each EXACT face's facets: planar faces -> straight-line polygon with holes; curved strip faces -> one flat quad per
            //    division step between its 2 rail arcs.
            var facets = new List<FlatFacet>();
            foreach (var task in exactTasks)
            {
                if (task.Planar)
                {
                    var outerPts = WalkLoopAsPolygon(task.Outer, edgePoints, edgeClosed, isHole: false);
                    // An outer ring with fewer than 3 points cannot make a face. The exception is
                    // caught by SolveInstance and logged as a failure for this item.
                    if (outerPts.Count < 3) throw new InvalidOperationException("Degenerate exact face #" + task.FaceIndex + ".");
                    var facet = new FlatFacet { Outer = outerPts };
                    foreach (var hole in task.Inner)
                    {
                        var ring = WalkLoopAsPolygon(hole, edgePoints, edgeClosed, isHole: true);
                        // Hole rings with fewer than 3 points are dropped without any message,
                        // unlike the outer ring, which throws.
                        if (ring.Count >= 3) facet.Inner.Add(ring);
                    }
                    facets.Add(facet);
                    continue;
                }

                facets.AddRange(BuildRuledStrip(task, edgePoints, edgeClosed));
            }

            return facets;
        }

        private bool TryBuildExactFaceTask(BrepFace face, int fi, Dictionary<int, bool> edgeIsArc, Dictionary<int, bool> edgeSupported, Dictionary<int, int> edgeSegments, out string skipReason, out FaceTask task)
        {
            skipReason = null;
            task = null;

            bool planar = face.IsPlanar(SurfaceFitTolerance);
            // Only single-curved faces (cylinder or cone) are treated as strips. Planar takes
            // precedence, so a flat face is never tested as a cylinder.
            bool curvedStrip = !planar && (face.IsCylinder(SurfaceFitTolerance) || face.IsCone(SurfaceFitTolerance));
            if (!planar && !curvedStrip) { skipReason = "doubly-curved or free-form surface"; return false; }

            BrepLoop outerLoop = face.OuterLoop;
            if (outerLoop == null) { skipReason = "no outer loop"; return false; }

            string reason;
            var outerPlan = BuildTrimPlan(outerLoop, edgeIsArc, edgeSupported, fi, "boundary", out reason);
            if (outerPlan == null) { skipReason = reason; return false; }

            if (curvedStrip)
            {
                // A hole in a curved face cannot be represented by the strip quads, which only
                // span the two rails.
                if (face.Loops.Count > 1) { skipReason = "curved face with holes"; return false; }
                var arcTrims = outerPlan.Where(t => t.IsArc).ToList();
                // A strip is defined by exactly two arc rails. Edges with no arc, such as straight
                // seams or end lines, become the connecting sides of the quads.
                if (arcTrims.Count != 2) { skipReason = "curved boundary is not exactly 2 rail arcs + connecting edges"; return false; }
                // Both rails must use the same count, because BuildRuledStrip pairs point k on one
                // rail with point k on the other. Taking the larger count keeps the coarser rail
                // within tolerance as well. This overwrites the shared edgeSegments entry, so step
                // 3 later divides these edges with the raised count; a later strip can raise a rail
                // it shares with this one, so the rails are matched again after step 2.
                int sharedSegments = Math.Max(edgeSegments[arcTrims[0].EdgeIndex], edgeSegments[arcTrims[1].EdgeIndex]);
                edgeSegments[arcTrims[0].EdgeIndex] = sharedSegments;
                edgeSegments[arcTrims[1].EdgeIndex] = sharedSegments;
            }

            task = new FaceTask { FaceIndex = fi, Planar = planar, Outer = outerPlan };
            if (planar)
            {
                foreach (BrepLoop loop in face.Loops)
                {
                    if (loop.LoopType != BrepLoopType.Inner) continue;
                    var holePlan = BuildTrimPlan(loop, edgeIsArc, edgeSupported, fi, "hole", out reason);
                    if (holePlan == null) { skipReason = reason; task = null; return false; }
                    task.Inner.Add(holePlan);
                }
            }
            return true;
        }

        private List<TrimPlan> BuildTrimPlan(BrepLoop loop, Dictionary<int, bool> edgeIsArc, Dictionary<int, bool> edgeSupported, int faceIndex, string loopLabel, out string failureReason)
        {
            failureReason = null;
            var plan = new List<TrimPlan>();
            foreach (BrepTrim trim in loop.Trims)
            {
                BrepEdge edge = trim.Edge;
                // Trims without an edge are skipped and so add no points to the polygon.
                if (edge == null) continue; // seamed/singular trims carry no edge
                int eIdx = edge.EdgeIndex;
                bool supported;
                if (!edgeSupported.TryGetValue(eIdx, out supported) || !supported)
                {
                    // A single unsupported edge rejects the whole loop, which sends the face to
                    // the shared path.
                    failureReason = "face #" + faceIndex + " has a " + loopLabel + " edge that is neither straight nor a circular arc (free-form NURBS edge).";
                    return null;
                }
                plan.Add(new TrimPlan { EdgeIndex = eIdx, IsArc = edgeIsArc[eIdx], Reversed = trim.IsReversed() });
            }
            return plan;
        }

        private int SegmentsForArc(Arc arc, double chordToleranceMM, List<string> log, int itemIndex)
        {
            double radius = arc.Radius;
            double angleRad = arc.Angle;
            // A zero radius or zero sweep leaves a single straight step, which also avoids
            // dividing by a zero step angle.
            if (radius <= RhinoMath.ZeroTolerance || angleRad <= RhinoMath.ZeroTolerance) return 1;

            int n;
            // The acos argument 1 - tol/R drops to 0 or below here. At tol == R the step would be
            // π, and beyond that the formula no longer bounds deviation, so a fixed minimum of 3
            // segments is used.
            if (chordToleranceMM >= radius)
            {
                // Once tolerance >= radius the formula below is undefined; use 3 segments and warn.
                n = 3;
                log.Add("[" + itemIndex + "] Warning: ChordToleranceMM (" + chordToleranceMM + ") >= arc radius (" + radius.ToString("0.##") + "); using minimum 3 segments for that arc.");
            }
            else
            {
                // Max chord deviation for a circular arc of radius R divided into n equal straight steps
                // (each subtending theta = angle/n) is R*(1 - cos(theta/2)) <= chordToleranceMM
                //   => theta = 2*acos(1 - chordToleranceMM/R) <= angle/n
                //   => n = ceil(angle / (2*acos(1 - chordToleranceMM/R)))
                double maxStepRad = 2.0 * Math.Acos(1.0 - chordToleranceMM / radius);
                // Worked example: R = 100, tolerance 1 gives maxStepRad = 2*acos(0.99) ≈ 0.2838
                // rad. A half circle (π ≈ 3.1416) then needs ceil(11.07) = 12 segments, and a full
                // circle needs 23.
                n = (int)Math.Ceiling(angleRad / maxStepRad);
                if (n < 1) n = 1;
            }

            // The cap means deviation on very small tolerances can exceed ChordToleranceMM. The
            // warning in the log records when that happens.
            if (n > MaxSegmentsPerArc)
            {
                log.Add("[" + itemIndex + "] Warning: ChordToleranceMM (" + chordToleranceMM + ") on radius " + radius.ToString("0.##") + " would need " + n + " segments; capped at " + MaxSegmentsPerArc + ".");
                n = MaxSegmentsPerArc;
            }
            return n;
        }

        // Walks a loop's ordered trims concatenating each edge's sampled points (direction per TrimPlan), dropping the last point of each
        // non-closed edge so the next edge's first point joins without duplication. Closed edges are added whole. Holes are reversed.
        private List<Point3d> WalkLoopAsPolygon(List<TrimPlan> plan, Dictionary<int, Point3d[]> edgePoints, Dictionary<int, bool> edgeClosed, bool isHole)
        {
            var pts = new List<Point3d>();
            foreach (TrimPlan trim in plan)
            {
                Point3d[] sampled = edgePoints[trim.EdgeIndex];
                var ordered = (trim.Reversed ? Enumerable.Reverse(sampled) : sampled).ToList();
                // The start and end points of a closed edge coincide, so adding it whole leaves a
                // duplicate end point. ClosedPolylineCurve skips closing when the first and last
                // points already match within 1e-9.
                if (edgeClosed[trim.EdgeIndex]) pts.AddRange(ordered);
                else pts.AddRange(ordered.Take(ordered.Count - 1));
            }
            // Reversing hole rings gives them the opposite winding to the outer boundary.
            if (isHole) pts.Reverse();
            return pts;
        }

        // Both rail arcs are divided with the same segment count. Each rail is taken in its trim direction, and the second is then
        // reversed so that index k pairs up across the strip; one flat quad is built per division interval.
        private List<FlatFacet> BuildRuledStrip(FaceTask task, Dictionary<int, Point3d[]> edgePoints, Dictionary<int, bool> edgeClosed)
        {
            var arcEdges = task.Outer.Where(t => t.IsArc).ToList();
            TrimPlan rail0 = arcEdges[0], rail1 = arcEdges[1];
            Point3d[] s0 = edgePoints[rail0.EdgeIndex];
            Point3d[] s1 = edgePoints[rail1.EdgeIndex];
            Point3d[] p0 = (rail0.Reversed ? Enumerable.Reverse(s0) : s0).ToArray();
            Point3d[] p1 = (rail1.Reversed ? Enumerable.Reverse(s1) : s1).ToArray();
            // Reversing the second rail (taken in its trim direction) lines up its index k with
            // index k on the first rail. Without this, each quad would cross the strip diagonally
            // and form a bow-tie.
            Array.Reverse(p1);

            if (p0.Length != p1.Length) throw new InvalidOperationException("Rail point count mismatch on face #" + task.FaceIndex + " (" + p0.Length + " vs " + p1.Length + ").");

            bool closed = edgeClosed[rail0.EdgeIndex] || edgeClosed[rail1.EdgeIndex];
            // With a closed rail, j wraps back to 0 so the last quad closes the ring, giving one
            // quad per sample. With open rails there are n+1 samples and n intervals.
            int quadCount = closed ? p0.Length : p0.Length - 1;
            var facets = new List<FlatFacet>();
            for (int i = 0; i < quadCount; i++)
            {
                int j = (i + 1) % p0.Length;
                var corners = new List<Point3d> { p0[i], p0[j], p1[j], p1[i] };
                facets.Add(new FlatFacet { Outer = corners });
            }
            return facets;
        }

        private Brep BuildBrepFromFacets(List<FlatFacet> facets, double tolerance, List<string> log, int itemIndex)
        {
            var breps = new List<Brep>();
            int buildFailures = 0;
            for (int fi = 0; fi < facets.Count; fi++)
            {
                var f = facets[fi];
                // Triangles and quads without holes go through CreateFromCornerPoints. A quad
                // whose four corners are not coplanar gives a non-planar face, so it is rejected
                // here and counted as a failure instead of being sent to CreatePlanarBreps.
                if (f.Inner.Count == 0 && f.Outer.Count <= 4)
                {
                    Brep q = f.Outer.Count == 3
                        ? Brep.CreateFromCornerPoints(f.Outer[0], f.Outer[1], f.Outer[2], tolerance)
                        : Brep.CreateFromCornerPoints(f.Outer[0], f.Outer[1], f.Outer[2], f.Outer[3], tolerance);
                    if (q != null && q.Faces.All(face => face.IsPlanar(tolerance)))
                    {
                        breps.Add(q);
                        continue;
                    }
                    q?.Dispose();
                    buildFailures++;
                    log.Add("[" + itemIndex + "] Warning: facet #" + fi + " (" + f.Outer.Count + "-gon) - CreateFromCornerPoints returned null, dropped.");
                    continue;
                }

                var boundary = new List<Curve> { ClosedPolylineCurve(f.Outer) };
                foreach (var hole in f.Inner) boundary.Add(ClosedPolylineCurve(hole));
                Brep[] newBreps = Brep.CreatePlanarBreps(boundary, tolerance);
                if (newBreps != null && newBreps.Length > 0)
                {
                    breps.AddRange(newBreps);
                    continue;
                }
                buildFailures++;
                log.Add("[" + itemIndex + "] Warning: facet #" + fi + " (" + f.Outer.Count + "-gon, " + f.Inner.Count + " hole(s)) - CreatePlanarBreps returned nothing, dropped.");
            }
            if (buildFailures > 0) log.Add("[" + itemIndex + "] " + buildFailures + "/" + facets.Count + " facet(s) failed to build.");
            // A single dropped facet leaves a hole in the shell, so the whole item fails instead
            // of returning an open or partial Brep.
            if (buildFailures > 0 || breps.Count == 0)
            {
                foreach (Brep b in breps) b.Dispose();
                return null;
            }
            Brep[] joined;
            try { joined = Brep.JoinBreps(breps, tolerance); }
            finally { foreach (Brep b in breps) b.Dispose(); }
            if (joined == null || joined.Length == 0) return null;
            // More than one piece means the facets did not close up into one connected shell.
            if (joined.Length > 1)
            {
                log.Add("[" + itemIndex + "] FAILED: join produced " + joined.Length + " separate pieces; partial geometry was not returned.");
                foreach (Brep b in joined) b.Dispose();
                return null;
            }
            return joined[0];
        }

        // Closes the point polygon (if not already closed) and returns it as a polyline curve.
        private Curve ClosedPolylineCurve(List<Point3d> pts)
        {
            var closed = new List<Point3d>(pts);
            // A single-point list gets its point repeated. An empty list would reach pts[0] and
            // throw.
            if (closed.Count == 0 || closed[0].DistanceTo(closed[closed.Count - 1]) > 1e-9) closed.Add(pts[0]);
            return new PolylineCurve(closed);
        }

        public override Guid ComponentGuid => new Guid("6470C8DE-AD32-4B92-B284-634D638A1A87");

        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override System.Drawing.Bitmap Icon => Properties.Resources.Comma_Tekla_SimplifyByChord;
    }
}

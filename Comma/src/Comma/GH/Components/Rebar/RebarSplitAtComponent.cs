/*
 * Splits each rebar curve in a tree into consecutive overlapping segments wherever it crosses
 * vertical planes built from splitter curves. SolveInstance pairs each bar branch with the
 * splitter branch of the same path. It turns each splitter and its lap and stagger settings,
 * looked up through TryMatch, into a Joint. For each bar it converts plane crossings into
 * arc-length Cut positions, sorts and de-duplicates them, and asks ComputeBoundaries where each
 * segment ends and the next begins. TrimByLength then cuts the pieces by arc length, and even and
 * odd bar indices in a set take different boundaries, which staggers neighbouring joints.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;


namespace Comma.GH.Components.Rebar
{
    public class RebarSplitAtComponent : GH_Component
    {
        /// <summary>
        /// Places the lap overlap relative to the cut position; the values must stay equal to the
        /// named integers on the Lap Side input, which are validated with Enum.IsDefined.
        /// </summary>
        protected enum LapSideMode { Left = 0, Right = 1, Middle = 2 }
        /// <summary>
        /// Says how even and odd bars are shifted apart at a joint; the values must stay equal to
        /// the Stagger input's named integers.
        /// </summary>
        protected enum StaggerMode { None = 0, Left = 1, Middle = 2, Right = 3 }

        /// <summary>
        /// One usable splitter with its resolved settings; Index is the splitter's position in its
        /// branch, used to break ties between cuts at equal positions and to name it in the log.
        /// </summary>
        private sealed class Joint
        {
            public Plane Plane;
            public int Index;
            public double LapLength;
            public double StaggerOffset;
            public LapSideMode Lap;
            public StaggerMode Stagger;
        }
        /// <summary>
        /// A crossing of one bar with one joint plane; Position is arc length from the bar's start.
        /// </summary>
        private sealed class Cut
        {
            public double Position;
            public Joint Joint;
        }

        public RebarSplitAtComponent()
            : base("Rebar Split At", "RebarSplitAt",
                "Cuts each rebar into consecutive segments at multiple splitter planes, with lap overlap and every other bar staggered, matching Tekla's rebar set Splitter.",
                "Comma", "Tekla Rebar") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Rebar Curves", "C", "Rebar centerline curves to split, one branch per rebar set.", GH_ParamAccess.tree);
            pManager.AddCurveParameter("Rebar Splitter", "S", "Splitter curves per set. Branch paths must match Rebar Curves exactly; all splitters in a branch apply to every bar in that branch.", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Lap Length", "LL", "Overlap per splitter. Match path/index; short lists repeat the last value. A single branch is shared across sets.", GH_ParamAccess.tree, 700.0);
            pManager.AddIntegerParameter("Lap Side", "LS", "Lap side per splitter. Match path/index; short lists repeat the last value. A single branch is shared across sets.", GH_ParamAccess.tree, 0);

            // Input 3 is Lap Side; these named values show as choices in the UI and must match
            // LapSideMode.
            Param_Integer lapSide = pManager[3] as Param_Integer;
            lapSide.AddNamedValue("Left", 0);
            lapSide.AddNamedValue("Right", 1);
            lapSide.AddNamedValue("Middle", 2);

            pManager.AddNumberParameter("Stagger Offset", "SO", "Offset per splitter (path/index; short lists repeat last; single branch shared). Along-bar shift applied to the periodically \"affected\" bar's cut position.", GH_ParamAccess.tree, 910.0);
            pManager.AddIntegerParameter("Stagger", "SG", "Direction per splitter (path/index; short lists repeat last; single branch shared). Direction of the along-bar shift applied to the periodically \"affected\" bar's cut position.", GH_ParamAccess.tree, 2);

            // Input 5 is Stagger; these named values must match StaggerMode.
            Param_Integer stagger = pManager[5] as Param_Integer;
            stagger.AddNamedValue("None", 0);
            stagger.AddNamedValue("Left", 1);
            stagger.AddNamedValue("Middle", 2);
            stagger.AddNamedValue("Right", 3);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Segments", "S", "Consecutive segments per bar. Output path is the input set path with the bar index appended.", GH_ParamAccess.tree);
            pManager.AddTextParameter("Log", "Lg", "Per-set and per-bar diagnostics.", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Structure<GH_Curve> barTree, planeTree;
            // Missing bar or splitter data ends the solve without setting either output.
            if (!DA.GetDataTree(0, out barTree) || !DA.GetDataTree(1, out planeTree)) return;

            GH_Structure<GH_Number> lapTree, staggerTree;
            GH_Structure<GH_Integer> lapSideTree, staggerModeTree;
            if (!DA.GetDataTree(2, out lapTree) || !DA.GetDataTree(3, out lapSideTree) ||
                !DA.GetDataTree(4, out staggerTree) || !DA.GetDataTree(5, out staggerModeTree))
                return;

            Message = "Per splitter";

            GH_Structure<GH_Curve> outTree = new GH_Structure<GH_Curve>();
            List<string> log = new List<string>();
            // Falls back to 0.01 when no document is active; this one value gates end crossings,
            // duplicate joints and segment sizes below.
            double tol = RhinoDoc.ActiveDoc?.ModelAbsoluteTolerance ?? 0.01;

            for (int s = 0; s < barTree.PathCount; s++)
            {
                GH_Path path = barTree.Paths[s];
                List<GH_Curve> bars = barTree.Branches[s];
                int planeIndex = planeTree.Paths.IndexOf(path);
                // With no matching path no joints are built, so each bar of the set passes through
                // as one whole copy.
                if (planeIndex < 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                        "Missing splitter branch " + path + "; bars preserved unchanged.");
                    log.Add(path + ": no matching splitter branch.");
                }

                var joints = new List<Joint>();
                if (planeIndex >= 0)
                {
                    List<GH_Curve> splitters = planeTree.Branches[planeIndex];
                    for (int i = 0; i < splitters.Count; i++)
                    {
                        GH_Number lapN, staggerOffsetN;
                        GH_Integer lapSideI, staggerModeI;
                        // Any unresolved setting aborts the whole solve with neither output set,
                        // not only this set.
                        if (!TryMatch(lapTree, path, i, out lapN) ||
                            !TryMatch(staggerTree, path, i, out staggerOffsetN) ||
                            !TryMatch(lapSideTree, path, i, out lapSideI) ||
                            !TryMatch(staggerModeTree, path, i, out staggerModeI))
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                                path + " splitter " + i + ": missing, empty or null parameter data. Match paths or supply one shared branch.");
                            return;
                        }
                        if (!FiniteNonnegative(lapN.Value) || !FiniteNonnegative(staggerOffsetN.Value) ||
                            !Enum.IsDefined(typeof(LapSideMode), lapSideI.Value) ||
                            !Enum.IsDefined(typeof(StaggerMode), staggerModeI.Value))
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                                path + " splitter " + i + ": lengths must be finite and nonnegative; Lap Side must be 0..2 and Stagger 0..3.");
                            return;
                        }

                        Curve splitter = splitters[i]?.Value;
                        // Invalid splitters are only logged and skipped, so their index leaves a
                        // gap in Joint.Index.
                        if (splitter == null || !splitter.IsValid) { log.Add(path + " splitter " + i + ": invalid curve; ignored."); continue; }
                        double tPlane = splitter.Domain.Mid;
                        // The plane spans the splitter's midpoint tangent and world Z, so it
                        // stands vertical along the splitter; a tangent parallel to Z yields an
                        // invalid plane.
                        Plane plane = new Plane(splitter.PointAt(tPlane), splitter.TangentAt(tPlane), Vector3d.ZAxis);
                        if (!plane.IsValid) { log.Add(path + " splitter " + i + ": cannot construct vertical plane; ignored."); continue; }

                        joints.Add(new Joint
                        {
                            Plane = plane,
                            Index = i,
                            LapLength = lapN.Value,
                            StaggerOffset = staggerOffsetN.Value,
                            Lap = (LapSideMode)lapSideI.Value,
                            Stagger = (StaggerMode)staggerModeI.Value,
                        });
                    }
                }

                for (int b = 0; b < bars.Count; b++)
                {
                    GH_Path childPath = path.AppendElement(b);
                    // The child branch is created before any skip, so every bar keeps its slot in
                    // the output tree even when it yields no segments.
                    outTree.EnsurePath(childPath);
                    Curve bar = bars[b]?.Value;
                    if (bar == null || !bar.IsValid || bar.IsClosed)
                    {
                        log.Add(childPath + ": requires a valid open curve; skipped.");
                        continue;
                    }
                    double L = bar.GetLength();
                    if (L <= tol)
                    {
                        log.Add(childPath + ": zero or tolerance-sized curve; skipped.");
                        continue;
                    }
                    // Map each plane intersection to a cut position along the bar,
                    // ignoring those at the bar ends.
                    var cuts = new List<Cut>();
                    foreach (Joint joint in joints)
                    {
                        CurveIntersections intersections = Intersection.CurvePlane(bar, joint.Plane, tol);
                        if (intersections == null) continue;
                        foreach (IntersectionEvent evt in intersections)
                        {
                            if (!evt.IsPoint) { log.Add(childPath + ": overlap with splitter plane ignored."); continue; }
                            // Crossings within tol of either end are dropped because they would
                            // leave a near-zero piece.
                            double p = bar.GetLength(new Interval(bar.Domain.Min, evt.ParameterA));
                            if (p > tol && p < L - tol)
                                cuts.Add(new Cut { Position = p, Joint = joint });
                        }
                    }
                    // When joints fall within tolerance of each other, the first
                    // one in position/splitter order is kept.
                    cuts.Sort((x, y) => x.Position != y.Position ? x.Position.CompareTo(y.Position) : x.Joint.Index.CompareTo(y.Joint.Index));
                    var distinct = new List<Cut>();
                    foreach (Cut candidate in cuts)
                    {
                        // A candidate is compared with the last kept cut, not the previous
                        // candidate: with tol 0.01, cuts at 1000, 1000.008 and 1000.015 keep 1000
                        // and 1000.015.
                        if (distinct.Count == 0 || candidate.Position - distinct[distinct.Count - 1].Position > tol) distinct.Add(candidate);
                        else log.Add(childPath + ": duplicate joint from splitter " + candidate.Joint.Index + " ignored; kept splitter " + distinct[distinct.Count - 1].Joint.Index + ".");
                    }

                    var segments = new List<GH_Curve>();
                    // segStart is the arc length where the current segment begins; after each cut
                    // it moves back to nextStart, before the cut's end, which creates the lap.
                    double segStart = 0.0;
                    bool failed = false;
                    foreach (Cut cut in distinct)
                    {
                        double evenEnd, oddEnd, evenNextStart, oddNextStart;
                        ComputeBoundaries(cut.Joint.Lap, cut.Joint.Stagger,
                            cut.Position, cut.Joint.LapLength, cut.Joint.StaggerOffset,
                            out evenEnd, out oddEnd, out evenNextStart, out oddNextStart);
                        // Parity of the bar's index within its set picks the even (a1/b1) or odd
                        // (a2/b2) boundaries, so adjacent bars get joints offset by the stagger.
                        double segEnd = (b % 2 == 1) ? oddEnd : evenEnd;
                        double nextStart = (b % 2 == 1) ? oddNextStart : evenNextStart;
                        // Rejects a tolerance-short segment, a boundary at or past the bar's ends,
                        // or a next start before the current start, as when a lap is longer than
                        // the piece before it; one bad joint drops every segment of the bar.
                        if (segEnd <= segStart + tol || segEnd >= L - tol || nextStart < 0 || nextStart >= L - tol || nextStart < segStart)
                        {
                            failed = true; break;
                        }
                        Curve segment = TrimByLength(bar, L, segStart, segEnd);
                        if (segment == null) { failed = true; break; }
                        segments.Add(new GH_Curve(segment));
                        segStart = nextStart;
                    }
                    // The remainder runs from the last restart to the bar's end; with no cuts this
                    // is a full copy of the bar.
                    Curve last = failed ? null : TrimByLength(bar, L, segStart, L);
                    if (last == null)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                            "Cannot split bar " + childPath + "; see Log.");
                        log.Add(childPath + ": joint boundaries outside bar, conflicting joints, or trim failed; no partial output emitted.");
                        // The bar's branch stays in the tree but empty.
                        continue;
                    }
                    segments.Add(new GH_Curve(last));
                    outTree.AppendRange(segments, childPath);
                    log.Add(childPath + ": " + distinct.Count + " joints, " + segments.Count + " segments.");
                }
            }

            DA.SetDataTree(0, outTree);
            DA.SetDataList(1, log);
        }

        /// <summary>Matches by path, or uses the only branch when the tree has
        /// a single one. Short lists repeat their last item.</summary>
        private static bool TryMatch<T>(GH_Structure<T> tree, GH_Path path, int index, out T value) where T : class, IGH_Goo
        {
            value = null;
            // A single-path tree serves every set whatever its path; a branch {700, 500} gives
            // splitter 0 the value 700 and splitters 1, 2 and on the value 500.
            int found = tree.PathCount == 1 ? 0 : tree.Paths.IndexOf(path);
            if (found < 0)
                return false;
            List<T> data = tree.Branches[found];
            if (data.Count == 0)
                return false;
            value = data[Math.Min(index, data.Count - 1)];
            // A null or invalid item counts as missing data.
            return value != null && value.IsValid;
        }

        private static bool FiniteNonnegative(double value)
        {
            // NaN, either infinity and negatives fail.
            return !double.IsNaN(value) && !double.IsInfinity(value) && value >= 0.0;
        }

        /// <summary>
        /// Returns the piece between two arc lengths from the curve start, or null when the range
        /// leaves 0..totalLength, is no longer than ZeroTolerance, or cannot be mapped or trimmed.
        /// </summary>
        private static Curve TrimByLength(Curve curve, double totalLength, double from, double to)
        {
            if (from < 0 || to > totalLength || to - from <= RhinoMath.ZeroTolerance)
                return null;
            if (from == 0 && to == totalLength)
                return curve.DuplicateCurve();
            // Ends lying at 0 or totalLength keep the exact domain bounds rather than going
            // through LengthParameter.
            double from2 = curve.Domain.Min, to2 = curve.Domain.Max;
            if (from > 0 && !curve.LengthParameter(from, out from2))
                return null;
            if (to < totalLength && !curve.LengthParameter(to, out to2))
                return null;
            Curve result = curve.Trim(from2, to2);
            return result != null && result.IsValid ? result : null;
        }

        /// <summary>
        /// Given cut position t, lap l and stagger offset s, a1 and a2 are where the even and odd
        /// bar's segment ends and b1 and b2 where its next segment starts; in every branch a1 − b1
        /// and a2 − b2 equal l, so the overlap is always the lap length.
        /// </summary>
        private static void ComputeBoundaries(
            LapSideMode lap, StaggerMode stagger,
            double t, double l, double s,
            out double a1, out double a2, out double b1, out double b2)
        {
            switch (lap)
            {
                // Left puts the overlap before the joint, from t − l to t when unstaggered.
                case LapSideMode.Left:
                    switch (stagger)
                    {
                        // Left stagger moves the odd bar's joint s toward the bar start; Right
                        // moves the even bar's joint s toward the end; Middle splits s evenly
                        // between them.
                        case StaggerMode.Left:   a1 = t;           a2 = t - s;         b1 = t - l;           b2 = t - s - l; break;
                        // With t 5000, l 700, s 910 the even bar ends at 4545 and restarts at
                        // 3845, the odd bar ends at 5455 and restarts at 4755.
                        case StaggerMode.Middle: a1 = t - 0.5*s;   a2 = t + 0.5*s;     b1 = t - 0.5*s - l;   b2 = t + 0.5*s - l; break;
                        case StaggerMode.Right:  a1 = t + s;       a2 = t;             b1 = t + s - l;       b2 = t - l; break;
                        default:                 a1 = t;           a2 = t;             b1 = t - l;           b2 = t - l; break;
                    }
                    break;
                // Right puts the overlap after the joint, from t to t + l when unstaggered.
                case LapSideMode.Right:
                    switch (stagger)
                    {
                        case StaggerMode.Left:   a1 = t + l;           a2 = t - s + l;     b1 = t;               b2 = t - s; break;
                        case StaggerMode.Middle: a1 = t + l - 0.5*s;   a2 = t + l + 0.5*s; b1 = t - 0.5*s;       b2 = t + 0.5*s; break;
                        case StaggerMode.Right:  a1 = t + s + l;       a2 = t + l;         b1 = t + s;           b2 = t; break;
                        default:                 a1 = t + l;           a2 = t + l;         b1 = t;               b2 = t; break;
                    }
                    break;
                default: // LapSideMode.Middle
                    // Middle centres the overlap on the joint, from t − l/2 to t + l/2 when
                    // unstaggered.
                    switch (stagger)
                    {
                        case StaggerMode.Left:   a1 = t + 0.5*l;   a2 = t - s + 0.5*l;     b1 = t - 0.5*l;       b2 = t - s - 0.5*l; break;
                        // The even and odd overlaps here sit s apart, centred on t − s/2 and t +
                        // s/2.
                        case StaggerMode.Middle: a1 = t - 0.5*(s-l); a2 = t + 0.5*(s+l);   b1 = t - 0.5*(s+l);   b2 = t + 0.5*(s-l); break;
                        case StaggerMode.Right:  a1 = t + s + 0.5*l; a2 = t + 0.5*l;       b1 = t + s - 0.5*l;   b2 = t - 0.5*l; break;
                        default:                 a1 = t + 0.5*l;   a2 = t + 0.5*l;         b1 = t - 0.5*l;       b2 = t - 0.5*l; break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Grasshopper identifies the component in saved definitions by this id, so it has to stay
        /// fixed.
        /// </summary>
        public override Guid ComponentGuid => new Guid("ca3e6229-15ce-4f33-a762-81c845ad94f8");
        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override System.Drawing.Bitmap Icon => Comma.GH.Components.Properties.Resources.Comma_Tekla_SplitAtT;
    }
}

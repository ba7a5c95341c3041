/*
 * Reorders a list of geometries by how far along a curve each one's anchor point projects,
 * measured as a fraction of arc length rather than raw curve parameter. SolveInstance gets an
 * anchor for each item and finds its closest curve parameter. ParameterToNormalized turns that
 * parameter into a length fraction, and the surviving item indices are then sorted by those
 * fractions. Items that are null, invalid, anchorless or cannot be projected are dropped, so both
 * outputs can be shorter than the input. The index output gives each sorted item's position in the
 * original input list.
 */
using Comma.Core;
using Comma.GH.Components.Properties;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Collections;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Comma.GH.Components.Points
{
    /// <summary>
    /// Sort geometries along a curve by their anchor points
    /// </summary>
    public class SortAlongCurvePlusComponent : GH_Component
    {

        // ctor
        public SortAlongCurvePlusComponent()
            : base("Sort Along Curve Plus", "AlongCrv+", "Sort geometries along a curve", "Comma", "Point")
        { }

        // declare inputs
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("Geometries", "G", "Geometries to sort", GH_ParamAccess.list);
            pManager.AddCurveParameter("Curve", "C", "Curve to sort along", GH_ParamAccess.item);
        }

        // declare outputs
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter("Geometries", "G", "Sorted geometries", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Indices", "I", "Geometry index map", GH_ParamAccess.list);
        }

        // logic
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var geos = new List<IGH_GeometricGoo>();
            Curve curve = null;

            if (!DA.GetDataList(0, geos)) return;
            if (!DA.GetData(1, ref curve)) return;

            if (curve == null || !curve.IsValid)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Curve is null or invalid.");
                return;
            }

            var domain = curve.Domain;

            // Index/score buffers with capacity hints
            var outputIndices = new RhinoList<int>(geos.Count);
            // Sized for every input, but only the first goodCount slots are filled, kept in step
            // with outputIndices.
            var scores = new double[geos.Count];

            int goodCount = 0;
            Point3d anchor = default;

            for (int i = 0; i < geos.Count; i++)
            {
                var goo = geos[i];
                if (goo == null || !goo.IsValid) continue;

                if (!GeometryAnchor.TryGetAnchorPoint(goo, out anchor))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Item #{i} has no valid anchor point; skipped.");
                    continue;
                }

                if (!curve.ClosestPoint(anchor, out double t))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Item #{i}: failed projecting to curve; skipped.");
                    continue;
                }

                // Scores are length fractions, so curves with uneven parameter spacing still sort
                // by distance along the curve.
                double score = ParameterToNormalized(curve, t, domain);

                outputIndices.Add(i);
                scores[goodCount++] = score;
            }

            // Both outputs receive empty lists when no item survived.
            if (goodCount == 0)
            {
                DA.SetDataList(0, new List<IGH_GeometricGoo>());
                DA.SetDataList(1, new List<int>());
                return;
            }

            // Trim scores so we don't over-allocate if some items were skipped
            if (goodCount < scores.Length)
                Array.Resize(ref scores, goodCount);

            // Sort indices by score
            outputIndices.Sort(scores);

            // Output structures
            var outGeos = new List<IGH_GeometricGoo>(goodCount);

            // Emit in ascending normalized-length order
            for (int k = 0; k < goodCount; k++)
            {
                // outputIndices now holds original positions in ascending score order, after
                // RhinoList.Sort used scores as keys. That sort needs scores trimmed to the list's
                // length. For example, scores 0.7 and 0.2 for items 0 and 2 give indices 2, 0.
                outGeos.Add(geos[outputIndices[k]]);
            }

            DA.SetDataList(0, outGeos);
            DA.SetDataList(1, outputIndices);
        }



        protected override Bitmap Icon => Resources.Comma_Point_SortAlongCurvePlus;
        public override Guid ComponentGuid => new Guid("E05D7601-5810-44FE-B411-CC7FA673EF72");
        public override GH_Exposure Exposure => GH_Exposure.secondary;

        // convert parameter to normalized length
        private static double ParameterToNormalized(Curve c, double tTarget, Interval dom)
        {
            // The projected parameter is clamped into the domain, and a zero-length domain gives
            // 0.
            if (tTarget < dom.T0) tTarget = dom.T0;
            if (tTarget > dom.T1) tTarget = dom.T1;

            if (Math.Abs(dom.T1 - dom.T0) <= RhinoMath.ZeroTolerance)
                return 0.0;

            // The parameters at length fractions 0 and 1 bound the search. If either lookup fails,
            // the matching domain end is used.
            if (!c.NormalizedLengthParameter(0.0, out double t0))
                t0 = dom.T0;
            if (!c.NormalizedLengthParameter(1.0, out double t1))
                t1 = dom.T1;

            if (Math.Abs(tTarget - t0) <= 1e-12) return 0.0;
            if (Math.Abs(tTarget - t1) <= 1e-12) return 1.0;

            // A reversed mapping, where t1 is below t0, flips the direction of the bisection.
            bool increasing = t1 > t0;
            double lo = 0.0, hi = 1.0;
            bool lookupFailed = false;

            // Bisects the length fraction, not the parameter. Each step looks up the parameter at
            // the middle fraction and keeps the half whose parameter range contains the target.
            // Forty halvings shrink the bracket to about 9e-13 of the full length.
            for (int iter = 0; iter < 40; iter++)
            {
                double mid = 0.5 * (lo + hi);
                if (!c.NormalizedLengthParameter(mid, out var tm))
                {
                    lookupFailed = true;
                    break;
                }

                // A parameter within 1e-12 of the target ends the bisection early.
                if (Math.Abs(tm - tTarget) <= 1e-12)
                    return Clamp01(mid);

                bool goRight = increasing ? (tm < tTarget) : (tm > tTarget);
                if (goRight) lo = mid; else hi = mid;
            }

            // After 40 iterations without a hit, the bracket's middle is the length fraction.
            if (!lookupFailed)
                return Clamp01(0.5 * (lo + hi));

            // Reached after a failed lookup. Example: domain [0, 10] and t = 2.5 give 0.25.
            double fallback = (tTarget - dom.T0) / (dom.T1 - dom.T0);
            return Clamp01(fallback);
        }

        /// <summary>
        /// Maps NaN or infinite values to 0 and clamps the rest into [0, 1], so every score stays
        /// in range for sorting.
        /// </summary>
        private static double Clamp01(double v)
            => (double.IsNaN(v) || double.IsInfinity(v)) ? 0.0 : Math.Max(0.0, Math.Min(1.0, v));

    }
}

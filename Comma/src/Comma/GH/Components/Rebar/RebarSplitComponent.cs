/*
 * Reads a flat list of rebar curves with per-curve first-segment lengths plus a shared stock
 * length and lap length. It rejects the run when stock minus lap is not positive. For each valid
 * curve it resolves a first-segment length and hands the actual cutting to
 * RebarSpliceUtil.SpliceBar. It gathers every bar's pieces into one output list and logs one line
 * per curve index.
 */
using System;
using System.Collections.Generic;
using Comma.Core;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;

namespace Comma.GH.Components.Rebar
{
    /// <summary>
    /// Splits a list of rebar curves into stock-length pieces, overlapping by
    /// a fixed lap length at every joint. The first segment's length is
    /// specified explicitly per bar.
    /// </summary>
    public class RebarSplitComponent : GH_Component
    {
        public RebarSplitComponent()
            : base("Rebar Split", "RebarSplit",
                "Splits rebar curves into stock-length, overlapping-lap pieces, using an explicit first-segment length per bar.",
                "Comma", "Tekla Rebar")
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Rebar Curves", "C", "Rebar centerline curves to splice.", GH_ParamAccess.list);
            pManager.AddNumberParameter("First Bar Length", "FL",
                "Length of each bar's first segment (before the first splice joint). "
                + "Matched to Rebar Curves by index; the last value is reused for any extra curves.",
                GH_ParamAccess.list, 12000.0);
            pManager.AddNumberParameter("Stock Length", "SL", "Length of a single mill-supplied bar.", GH_ParamAccess.item, 12000.0);
            pManager.AddNumberParameter("Lap Length", "LL", "Required overlap length at every splice joint.", GH_ParamAccess.item, 1090.0);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "C", "Spliced rebar segments.", GH_ParamAccess.list);
            pManager.AddTextParameter("Log", "Lg", "Per-item diagnostics.", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var curves = new List<Curve>();
            var firstBarLengths = new List<double>();
            double stockLength = 12000.0, lapLength = 1090.0;
            // Without curves the solve ends with no outputs set; absent scalar inputs keep the
            // defaults above and an absent length list stays empty.
            if (!DA.GetDataList(0, curves)) return;
            DA.GetDataList(1, firstBarLengths);
            DA.GetData(2, ref stockLength);
            DA.GetData(3, ref lapLength);

            var log = new List<string>();
            var outCurves = new List<Curve>();

            // An empty curve list still sets both outputs, an empty Curves list and a one-line
            // log.
            if (curves == null || curves.Count == 0)
            {
                log.Add("No rebar curves supplied.");
                DA.SetDataList(0, outCurves);
                DA.SetDataList(1, log);
                return;
            }

            // With the defaults this is 12000 − 1090 = 10910; a lap equal to or longer than the
            // stock stops the whole run.
            double bodyLength = stockLength - lapLength;
            if (bodyLength <= RhinoMath.ZeroTolerance)
            {
                log.Add("Stock Length must be greater than Lap Length.");
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Stock Length must be greater than Lap Length.");
                DA.SetDataList(0, outCurves);
                DA.SetDataList(1, log);
                return;
            }

            for (int i = 0; i < curves.Count; i++)
            {
                Curve c = curves[i];
                if (c == null || !c.IsValid)
                {
                    log.Add($"[{i}] Skipped: null or invalid curve.");
                    continue;
                }

                // An empty length list falls back to the stock length; with lengths [6000, 8000]
                // and four curves, curves 2 and 3 use 8000, and a zero or negative entry becomes
                // bodyLength.
                double firstBarLength = stockLength;
                if (firstBarLengths.Count > 0)
                    firstBarLength = firstBarLengths[Math.Min(i, firstBarLengths.Count - 1)];
                if (firstBarLength <= RhinoMath.ZeroTolerance)
                    firstBarLength = bodyLength;

                // Pieces of all bars are appended to one flat list in curve order, so Curves
                // carries no marker of where one bar's pieces end.
                var pieces = RebarSpliceUtil.SpliceBar(c,
                    firstBarLength, stockLength, lapLength, bodyLength);

                // A curve yielding no pieces adds nothing to Curves and is only logged.
                if (pieces.Count == 0)
                {
                    log.Add($"[{i}] Skipped: could not splice (degenerate curve?).");
                    continue;
                }

                log.Add($"[{i}] {pieces.Count} segment(s), length {c.GetLength():0.#} mm.");
                outCurves.AddRange(pieces);
            }

            DA.SetDataList(0, outCurves);
            DA.SetDataList(1, log);
        }

        /// <summary>
        /// Grasshopper identifies the component in saved definitions by this id, so it has to stay
        /// fixed.
        /// </summary>
        public override Guid ComponentGuid => new Guid("a38283e4-c956-4869-98bf-f09199c1e6b3");
        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override System.Drawing.Bitmap Icon => Comma.GH.Components.Properties.Resources.Comma_Tekla_RebarSplit;
    }
}

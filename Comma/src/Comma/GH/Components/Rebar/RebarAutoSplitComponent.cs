/*
 * Splits each valid input curve into lapped segments through RebarSpliceUtil.SpliceBar and gathers
 * every segment into one flat list, with one log line per input. SolveInstance reads the curves
 * and the three lengths, checks that the stock length exceeds the lap length, then walks the
 * curves in input order so that even and odd indices get different first split lengths. Invalid
 * curves and failed splices are logged and left out of the curve output.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using Comma.Core;
using Comma.GH.Components.Properties;

namespace Comma.GH.Components.Rebar
{
    /// <summary>
    /// Grasshopper wrapper around <see cref="RebarSpliceUtil"/>.
    /// Takes long rebar centerlines and cuts them into mill-stock-length pieces
    /// with the required overlap (lap) at each splice joint, with alternating
    /// bars getting their splice pattern shifted so joints are staggered.
    /// </summary>
    public class RebarAutoSplitComponent : GH_Component
    {
        public RebarAutoSplitComponent()
            : base("Rebar Auto Split", "RebarAutoSplit",
                "Splices long rebar curves into stock-length, overlapping-lap pieces, staggering alternating bars' splice positions.",
                "Comma", "Tekla Rebar")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Rebar Curves", "C", "Rebar centerline curves to splice.", GH_ParamAccess.list);
            // The defaults apply when these inputs are left unconnected; the three values are
            // passed on as plain numbers with no unit conversion here.
            pManager.AddNumberParameter("Stock Length", "SL", "Length of a single mill-supplied bar.", GH_ParamAccess.item, 12000.0);
            pManager.AddNumberParameter("Lap Length", "LL", "Required overlap length at every splice joint.", GH_ParamAccess.item, 1090.0);
            pManager.AddNumberParameter("Stagger Offset", "SO", "Shift applied to alternating bars' first splice position.", GH_ParamAccess.item, 1420.0);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "C", "Spliced rebar segments.", GH_ParamAccess.list);
            pManager.AddTextParameter("Log", "Lg", "Per-item diagnostics.", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var curves = new List<Curve>();
            double stockLength = 12000.0;
            double lapLength = 1090.0;
            double stagger = 1420.0;

            // Without curves the component returns before setting any output; the three number
            // reads below keep their initial values when they get no data.
            if (!DA.GetDataList(0, curves)) return;
            DA.GetData(1, ref stockLength);
            DA.GetData(2, ref lapLength);
            DA.GetData(3, ref stagger);

            var log = new List<string>();
            var outputs = new List<Curve>();

            if (curves == null || curves.Count == 0)
            {
                log.Add("No rebar curves supplied.");
                DA.SetDataList(0, outputs);
                DA.SetDataList(1, log);
                return;
            }

            // The advance between splice joints is one stock bar minus one lap, e.g. 12000 - 1090
            // = 10910 with the defaults. A value at or below zero tolerance, such as a lap of
            // 12000 with a stock length of 12000, stops the whole solve with an error.
            double cutIncrement = stockLength - lapLength;
            if (cutIncrement <= RhinoMath.ZeroTolerance)
            {
                log.Add("Stock Length must be greater than Lap Length.");
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Stock Length must be greater than Lap Length.");
                DA.SetDataList(0, outputs);
                DA.SetDataList(1, log);
                return;
            }

            for (int i = 0; i < curves.Count; i++)
            {
                var curve = curves[i];
                if (curve == null || !curve.IsValid)
                {
                    log.Add($"[{i}] Skipped: null or invalid curve.");
                    continue;
                }

                // Even-indexed bars get a first split shortened by the stagger and odd-indexed
                // bars the full stock length, e.g. 12000 - 1420 = 10580 versus 12000, so
                // neighbouring bars get their joints at different positions. The parity follows
                // the input index, so skipped items still count.
                double splitLen = (i % 2) == 0 ? (stockLength - stagger) : stockLength;
                // A stagger equal to or larger than the stock length would give a zero or negative
                // first piece, so the cut increment is used instead.
                if (splitLen <= RhinoMath.ZeroTolerance) splitLen = cutIncrement;

                var segments = RebarSpliceUtil.SpliceBar(curve, splitLen, stockLength, lapLength, cutIncrement);
                if (segments.Count == 0)
                {
                    log.Add($"[{i}] Skipped: could not splice (degenerate curve?).");
                    continue;
                }

                log.Add($"[{i}] {segments.Count} segment(s), length {curve.GetLength():0.#} mm.");
                outputs.AddRange(segments);
            }

            DA.SetDataList(0, outputs);
            DA.SetDataList(1, log);
        }

        public override Guid ComponentGuid
        {
            // Grasshopper identifies the component by this value in saved definitions, so it must
            // stay fixed.
            get { return new Guid("c4d37d25-defc-4839-999a-20bd07319b79"); }
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;
        protected override System.Drawing.Bitmap Icon => Resources.Comma_Tekla_RebarAutoSplit;
    }
}

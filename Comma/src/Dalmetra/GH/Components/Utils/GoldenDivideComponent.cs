/*
 * A curve is split at the arc-length position that divides it in the golden ratio. The total
 * length sets the target length: CommaConstant.PHI gives the longer part, and FromEnd switches the
 * target to the shorter part, which moves the long piece to the end. The target is turned into a
 * curve parameter, and the curve is trimmed at that parameter into a start piece and an end piece.
 * Each piece is tagged with a user string saying whether it is the long or the short part.
 */
using System;
using System.Drawing;
using Comma.Core;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Dalmetra.GH.Components.Utils
{
    public class GoldenDivideComponent : GH_Component
    {
        public GoldenDivideComponent()
          : base("Golden Divide", "GoldDiv",
                 "Divides a curve into golden sections by arc length (a/b = φ).",
                 "Dalmetra", "Util")
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curve", "C", "Curve to divide by the golden ratio (uses arc length).", GH_ParamAccess.item);
            pManager.AddBooleanParameter("FromEnd", "E", "If true, measure the longer part from the end; else from the start.", GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddPointParameter("Point", "P", "Golden division point on the curve.", GH_ParamAccess.item);
            pManager.AddNumberParameter("t", "t", "Curve parameter at division (original domain).", GH_ParamAccess.item);
            pManager.AddCurveParameter("A", "A", "First subcurve.", GH_ParamAccess.item);
            pManager.AddCurveParameter("B", "B", "Second subcurve.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Curve crv = null;
            bool fromEnd = false;

            if (!DA.GetData(0, ref crv)) return;
            if (!DA.GetData(1, ref fromEnd)) return;

            if (crv == null || !crv.IsValid)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid curve.");
                return;
            }

            // The document's absolute tolerance, or 0.01 without a document, sets the shortest
            // curve that is accepted.
            double absTol = Rhino.RhinoDoc.ActiveDoc?.ModelAbsoluteTolerance ?? 0.01;
            double totalLen = crv.GetLength();
            if (totalLen <= absTol)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Curve length is zero or invalid.");
                return;
            }

            // Taking PHI as about 1.618, a curve 100 long gives longer ≈ 61.8. The target is 61.8
            // from the start, or 38.2 from the start when FromEnd is true.
            double longer = totalLen / CommaConstant.PHI; // length of the longer part (a = b·φ)
            double targetLen = fromEnd ? (totalLen - longer) : longer;

            // LengthParameter measures the target length from the curve's start. On failure the
            // solve stops with an error and sets no outputs.
            if (!crv.LengthParameter(targetLen, out double t))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to find parameter at the target arc length.");
                return;
            }

            Point3d P = crv.PointAt(t);

            // Both trims use the original domain, so t splits the curve exactly at P, and the
            // first piece always runs from the start.
            Interval dom = crv.Domain;
            Curve c1 = crv.Trim(new Interval(dom.T0, t));
            Curve c2 = crv.Trim(new Interval(t, dom.T1));

            // Annotate which part is longer
            c1?.SetUserString("GoldenPart", fromEnd ? "short" : "long");
            c2?.SetUserString("GoldenPart", fromEnd ? "long" : "short");

            // Outputs
            DA.SetData(0, P);
            DA.SetData(1, t);
            // Trim can return null. The null-conditional calls above skip tagging in that case,
            // and the null piece is still passed to the output.
            DA.SetData(2, c1);
            DA.SetData(3, c2);
        }

        protected override System.Drawing.Bitmap Icon => Comma.GH.Components.Properties.Resources.Comma_Util_GoldenDivide;
        public override Guid ComponentGuid => new Guid("41A3ABAF-AC95-4BE3-AC2A-4D8A67D3050B");
        public override GH_Exposure Exposure => GH_Exposure.quarternary;
    }
}

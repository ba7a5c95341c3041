/*
 * Rounds a curve's corners at chosen parameters, replacing each corner with a circular arc of the
 * given radius. SolveInstance splits the curve into segments and snaps each valid input parameter
 * to the nearest corner. It then asks RhinoCommon for fillet points on the two segments that meet
 * there. Each success adds a pair of cut parameters on the original curve and an arc. Overlapping
 * pairs are dropped, the curve is trimmed into the pieces between cuts, and the pieces and arcs
 * are joined into one curve.
 */
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Comma.GH.Components.Curves
{
    public class FilletCurvePlusComponent : GH_Component
    {
        public FilletCurvePlusComponent()
          : base("Fillet Curve Plus", "Fillet+",
              "Fillet a curve at multi parameters",
              "Comma", "Curve")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curve", "C", "Curve to fillet", GH_ParamAccess.item);
            pManager.AddNumberParameter("Parameter", "t", "Curve parameter to fillet", GH_ParamAccess.list);
            pManager.AddNumberParameter("Radius", "R", "Radius of fillet at each parameter, or a single radius to apply to all parameters", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Curve", "C", "Filleted curve", GH_ParamAccess.item);
            pManager.AddNumberParameter("Parameter", "t", "Parameter where the fillet eventually occured", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Curve crv = null;
            List<double> tList = new List<double>();
            List<double> rList = new List<double>();

            if (!DA.GetData(0, ref crv)) { return; }
            if (!DA.GetDataList(1, tList)) { return; }
            if (!DA.GetDataList(2, rList)) { return; }

            if (crv == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid curve.");
                return;
            }

            // One radius is reused for every parameter; otherwise radii pair with parameters by
            // position. A mismatch outputs the unchanged curve with an error.
            if (rList.Count != 1 && rList.Count != tList.Count)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "There should be an equal amount of parameters and radii, or a single radius.");
                DA.SetData(0, crv);
                return;
            }

            Curve[] segments = crv.DuplicateSegments();
            if (segments == null || segments.Length == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Curve could not be segmented.");
                DA.SetData(0, crv);
                return;
            }

            // pts lists the corners in order (the start of the first segment, each inner segment
            // end, the end of the last), so it has one more entry than segments. segPts holds the
            // matching parameters on the whole curve, using the domain ends directly for the first
            // and last.
            List<Point3d> pts = new List<Point3d>();
            List<double> segPts = new List<double>();
            pts.Add(segments[0].PointAtStart);
            segPts.Add(crv.Domain.T0);
            for (int i = 0; i < segments.Length - 1; i++)
            {
                Curve c = segments[i];
                pts.Add(c.PointAtEnd);
                double t = 0;
                crv.ClosestPoint(c.PointAtEnd, out t);
                segPts.Add(t);
            }
            pts.Add(segments[segments.Length - 1].PointAtEnd);
            segPts.Add(crv.Domain.T1);

            List<(double t, double r)> paramPairs = new List<(double, double)>();
            for (int i = 0; i < tList.Count; i++)
            {
                double tPair = tList[i];
                double rPair = rList.Count == 1 ? rList[0] : rList[i];

                // Out-of-domain parameters are dropped with a remark, so the later lists can be
                // shorter than the inputs.
                if (tPair <= crv.Domain.Max && tPair >= crv.Domain.Min)
                    paramPairs.Add((tPair, rPair));
                else
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, $"Parameter {tPair} out of curve domain.");
            }

            // Sorting orders the fillets along the curve, which the overlap scan relies on when it
            // compares neighbouring cut pairs.
            paramPairs.Sort((a, b) => a.t.CompareTo(b.t));

            List<double> tSorted = paramPairs.ConvertAll(p => p.t);
            List<double> rSorted = paramPairs.ConvertAll(p => p.r);

            List<Point3d> curvePts = tSorted.ConvertAll(t => crv.PointAt(t));

            List<double> cuttingPts = new List<double>();
            List<Arc> fillets = new List<Arc>();
            List<double> remapT = new List<double>();
            // The input parameters of the fillets made, so that they stay aligned with fillets.
            List<double> filletT = new List<double>();

            for (int i = 0; i < curvePts.Count; i++)
            {
                double r = rSorted[i];
                double t = tSorted[i];

                List<double> dList = new List<double>();
                foreach (double p in segPts)
                    dList.Add(Math.Abs(p - t));

                // The corner is chosen by parameter distance, and IndexOf takes the first of equal
                // minima. Example: corners at 0, 1, 2, 3 and t = 1.4 give distances 1.4, 0.4, 0.6,
                // 1.6, so index 1.
                int index = dList.IndexOf(dList.Min());
                Point3d ptA = pts[index];

                Curve A, B;
                // The start and end points share the corner between the last and first segment, so
                // a fillet there spans the seam. An open curve has no corner there.
                if (!crv.IsClosed && (index == 0 || index == pts.Count - 1))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, $"Fillet failed at parameter {t}.");
                    continue;
                }
                // On a closed curve the end corners are the seam, filleted between the last and
                // first segments. An inner index uses the segment ending there and the one
                // starting there.
                if (index == 0 || index == pts.Count - 1)
                {
                    A = segments[segments.Length - 1];
                    B = segments[0];
                }
                else
                {
                    A = segments[index - 1];
                    B = segments[index];
                }

                double tA = 0, tB = 0;
                A.ClosestPoint(ptA, out tA);
                B.ClosestPoint(ptA, out tB);
                double t1 = 0, t2 = 0;
                Plane plane;

                if (Rhino.Geometry.Curve.GetFilletPoints(A, B, r, tA, tB, out t1, out t2, out plane))
                {
                    Point3d pt1 = A.PointAt(t1);
                    Point3d pt2 = B.PointAt(t2);

                    double tPt1 = 0, tPt2 = 0;
                    crv.ClosestPoint(pt1, out tPt1);
                    crv.ClosestPoint(pt2, out tPt2);

                    // Cuts are added in pairs, so pair i lines up with fillets[i], remapT[i] and
                    // filletT[i]. The removal code below depends on that alignment.
                    cuttingPts.Add(tPt1);
                    cuttingPts.Add(tPt2);

                    // The arc leaves pt1 along the curve's tangent at the first cut and ends at
                    // pt2.
                    Vector3d tangent = crv.TangentAt(tPt1);
                    fillets.Add(new Arc(pt1, tangent, pt2));
                    // remapT stores the snapped corner parameter, not the input t, and is what the
                    // second output reports.
                    remapT.Add(segPts[index]);
                    filletT.Add(t);
                }
                else
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, $"Fillet failed at parameter {t}.");
            }

            // A pair whose first value exceeds its second marks a fillet spanning a closed curve's
            // seam, starting near the domain end and finishing near its start.
            bool crossover = false;

            if (cuttingPts.Count % 2 != 0)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Unexpected number of trimming parameters.");
            else
            {
                for (int i = 0; i < cuttingPts.Count; i += 2)
                {
                    if (cuttingPts[i] > cuttingPts[i + 1])
                    {
                        crossover = true;
                        break;
                    }
                }
            }

            // Starting at 0 makes prevIndex wrap to the last cut, so the first fillet is also
            // checked against the last. This is done only when a pair crosses the seam; otherwise
            // the last cut lies after the first in parameter order.
            int scanStart = crossover ? 0 : 2;
            int start = scanStart;

            // Remove any overlaps
            while (cuttingPts.Count >= 4 && start < cuttingPts.Count)
            {
                int prevIndex = (start + cuttingPts.Count - 1) % cuttingPts.Count;
                int currIndex = start % cuttingPts.Count;

                double tPrev = cuttingPts[prevIndex];
                double tCurr = cuttingPts[currIndex];

                // An overlap means the previous fillet ends after this one begins. Example: pairs
                // (1.0, 1.6) and (1.4, 2.1) at start 2 give 1.6 > 1.4, so the second pair and its
                // fillet go.
                if (tPrev > tCurr)
                {
                    // Pair n occupies cut indices 2n and 2n+1, so the later of the two overlapping
                    // fillets is the one removed, and the second RemoveAt takes the value that
                    // shifted down.
                    int n = start / 2;
                    double overlapParam = n < filletT.Count ? filletT[n] : double.NaN;

                    cuttingPts.RemoveAt(currIndex);
                    cuttingPts.RemoveAt(currIndex);

                    if (n < fillets.Count)
                        fillets.RemoveAt(n);

                    if (n < remapT.Count)
                        remapT.RemoveAt(n);

                    if (n < filletT.Count)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, $"Overlapping fillet at parameter {overlapParam} was removed.");
                        filletT.RemoveAt(n);
                    }

                    // Stepping back two re-checks the earlier fillet against its new neighbour, but
                    // never before where the scan began.
                    start = Math.Max(start - 2, scanStart);
                }
                else
                {
                    start += 2;
                }
            }

            // Removals may have dropped the seam-crossing pair, so crossover is checked again
            // before trimming.
            crossover = false;
            if (cuttingPts.Count % 2 == 0)
            {
                for (int i = 0; i < cuttingPts.Count; i += 2)
                {
                    if (cuttingPts[i] > cuttingPts[i + 1])
                    {
                        crossover = true;
                        break;
                    }
                }
            }

            // After sorting, consecutive values bound the pieces to keep. Open example on [0, 3]:
            // cuts 0.8, 1.2, 1.8, 2.2 plus the domain ends give (0, 0.8), (1.2, 1.8), (2.2, 3).
            // Closed example on [0, 10] with pairs (9.5, 0.5) and (4, 5): sorted 0.5, 4, 5, 9.5
            // give (0.5, 4) and (5, 9.5), and the arc covers the seam.
            cuttingPts.Sort();
            if (!crossover)
            {
                cuttingPts.Insert(0, crv.Domain.T0);
                cuttingPts.Add(crv.Domain.T1);
            }

            List<Curve> trimmedCurves = new List<Curve>();

            //Trim the main curve
            for (int i = 0; i + 1 < cuttingPts.Count; i += 2)
            {
                double t0 = cuttingPts[i];
                double t1 = cuttingPts[i + 1];
                if (t0 < t1)
                {
                    Curve c = crv.Trim(t0, t1);
                    if (c != null) trimmedCurves.Add(c);
                }
            }

            // With nothing to keep, the original curve is output with the corner parameters.
            if (trimmedCurves.Count == 0)
            {
                DA.SetData(0, crv);
                DA.SetDataList(1, remapT);
                return;
            }

            foreach (Arc arc in fillets)
                trimmedCurves.Add(arc.ToNurbsCurve());

            // The join uses the active document's absolute tolerance, so the result depends on
            // that document's settings.
            Curve[] joined = Curve.JoinCurves(trimmedCurves, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);

            // Anything but one joined curve means the pieces and arcs did not form a single chain,
            // so the original curve is returned.
            if (joined.Length != 1)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Fillets failed to join cleanly.");
                DA.SetData(0, crv);
                DA.SetDataList(1, remapT);
                return;
            }

            DA.SetData(0, joined[0]);
            DA.SetDataList(1, remapT);
        }

        protected override Bitmap Icon => Properties.Resources.Comma_Curve_FilletPlus;

        public override Guid ComponentGuid => new Guid("03699F9A-402D-4737-A6FA-1C31EF36BC67");

        public override GH_Exposure Exposure => GH_Exposure.tertiary;
    }
}

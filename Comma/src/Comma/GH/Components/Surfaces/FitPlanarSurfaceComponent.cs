/*
 * Takes a closed planar polyline and moves one of its edges onto a boundary plane, offset by a
 * gap, by extending the two neighbouring edges until they meet that plane. The edge moved is the
 * one matching the optional Edge line, or, when no edge matches, the one whose midpoint is nearest
 * the plane. ExtendLineToPlane lengthens the neighbours, and the chosen edge is replaced by the
 * segment joining their new ends. Curves that are not polyline curves give no output.
 */
using Comma.GH.Components.Properties;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Comma.GH.Components.Surfaces
{
    public class FitPlanarSurfaceComponent : GH_Component
    {
        public FitPlanarSurfaceComponent()
          : base("Fit Planar Curve", "FitCrv",
              "Extend a planar, closed curve to a boundary with gap",
              "Comma", "Surface")
        { }




        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curve", "C", "Planar, closed curve to extend", GH_ParamAccess.item);
            pManager.AddPlaneParameter("Plane", "Pl", "Plane boundary", GH_ParamAccess.item);
            pManager.AddNumberParameter("Gap", "G", "Gap from boundary", GH_ParamAccess.item,0);

            pManager.AddLineParameter("Edge", "E", "Manual pick edge to extend", GH_ParamAccess.item);
            pManager[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Curve", "C", "Extened curve", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Curve crv = null;
            Plane plane = Plane.Unset;
            double gap = 0; 
            Line seg = Line.Unset;

            if (!DA.GetData(0, ref crv)) return;
            if (!DA.GetData(1, ref plane)) return;
            if (!DA.GetData(2, ref gap)) return;

            DA.GetData(3, ref seg);

            if (!crv.IsPlanar()|| !crv.IsValid ||
                !crv.IsClosed)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Curve is not Planar/Closed");
                return;

            }

            // Only a PolylineCurve goes on; other closed planar curves end the solve without a
            // message.
            PolylineCurve polyCrv = crv as PolylineCurve;
            if (polyCrv == null) return;

            if (!polyCrv.TryGetPolyline(out Polyline polyline)) return;

            int index = -1;
            Line edge = Line.Unset;

            if (seg == Line.Unset ||
                !seg.IsValid)
            {
                double minDistance = double.MaxValue;
                // Edges are consecutive point pairs; a closed polyline repeats its first point at
                // the end, so Count points make Count - 1 edges.
                for (int i = 0; i < polyline.Count - 1; i++)
                {
                    Line temp = new Line(polyline[i], polyline[i + 1]);
                    Point3d midPoint = temp.PointAt(0.5);
                    double dist = Math.Abs(plane.DistanceTo(midPoint));
                    if (dist < minDistance)
                    {
                        minDistance = dist;
                        index = i;
                        edge = temp;
                    }
                }
            }
            else
            {
                for (int i = 0; i < polyline.Count - 1; i++)
                {
                    Line temp = new Line(polyline[i], polyline[i + 1]);
                    // The supplied line matches an edge when its two ends coincide with the edge's
                    // ends within ZeroTolerance in either order, so the line's direction does not
                    // matter.
                    if ((!temp.From.EpsilonEquals(seg.From, Rhino.RhinoMath.ZeroTolerance) || !temp.To.EpsilonEquals(seg.To, Rhino.RhinoMath.ZeroTolerance)) &&
                       ((!temp.From.EpsilonEquals(seg.To, Rhino.RhinoMath.ZeroTolerance) || !temp.To.EpsilonEquals(seg.From, Rhino.RhinoMath.ZeroTolerance))))
                    {
                        continue;
                    }
                    index = i;
                    edge = temp;
                    break;
                }
                // An Edge input that matches no edge falls back to the edge nearest the plane.
                if (index == -1)
                {
                    double minDistance = double.MaxValue;
                    for (int i = 0; i < polyline.Count - 1; i++)
                    {
                        Line temp = new Line(polyline[i], polyline[i + 1]);
                        Point3d midPoint = temp.PointAt(0.5);
                        double dist = Math.Abs(plane.DistanceTo(midPoint));
                        if (dist < minDistance)
                        {
                            minDistance = dist;
                            index = i;
                            edge = temp;
                        }
                    }
                }
            }

            // Indices wrap over the Count - 1 distinct points. Example: a square P0..P3 closed by
            // P0 has Count 5; picking index 1 gives prevIndex 0, nextIndex 2 and nextNextIndex 3,
            // so the neighbours are P0→P1 and P2→P3.
            int prevIndex = (index - 1 + polyline.Count - 1) % (polyline.Count - 1);
            int currIndex = index;
            int nextIndex = index + 1;
            int nextNextIndex = (index + 2) % (polyline.Count - 1);

            Line prevEdge = new Line(polyline[prevIndex], polyline[currIndex]);
            Line nextEdge = new Line(polyline[nextIndex], polyline[nextNextIndex]);

            // Both neighbours are aimed toward the chosen edge's midpoint: P0→P1 keeps its
            // direction, while P2→P3 is turned to run from P2 toward the plane, which leaves its
            // new end in nextEdge.To.
            prevEdge = ExtendLineToPlane(prevEdge, plane, edge.PointAt(0.5), gap);
            nextEdge = ExtendLineToPlane(nextEdge, plane, edge.PointAt(0.5), gap);

            // Continuing the example, the list becomes P0, P0 again, the first hit point, the
            // second hit point, P3 and the closing P0; P1 and P2 drop out because the chosen edge
            // is replaced.
            List<Point3d> newPoints = new List<Point3d>(polyline.Count + 2);
            for (int i = 0; i < index; i++) newPoints.Add(polyline[i]);

            newPoints.Add(prevEdge.From);
            newPoints.Add(prevEdge.To);

            newPoints.Add(nextEdge.To);

            for (int i = index + 2; i < polyline.Count - 1; i++)
                newPoints.Add(polyline[i]);

            newPoints.Add(newPoints[0]);

            // CullDuplicates removes the repeated P0, including the closing copy, so the first
            // point is appended again whenever the first and last points differ.
            List<Point3d> uniquePoints = Point3d.CullDuplicates(newPoints, Rhino.RhinoMath.ZeroTolerance).ToList();
            if (uniquePoints[0].DistanceTo(uniquePoints[uniquePoints.Count - 1]) > Rhino.RhinoMath.ZeroTolerance)
                uniquePoints.Add(uniquePoints[0]);


            PolylineCurve newPolyline = new PolylineCurve(uniquePoints);
            if (!newPolyline.IsValid || !newPolyline.IsClosed)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Resulting curve is invalid or not closed.");
                return;
            }

            DA.SetData(0, newPolyline);
        }

        /// <summary>
        /// Orients the edge's unit direction from edge.From toward referencePoint, moves the plane
        /// by gap along its normal, and intersects a 100000-long line starting at edge.From with
        /// that plane. Plane is a struct, so the caller's plane is not moved. The returned line
        /// runs from edge.From to the hit point, or is the unchanged edge when there is no
        /// intersection, as for an edge parallel to the plane.
        /// </summary>
        public Line ExtendLineToPlane(Line edge, Plane plane, Point3d referencePoint, double gap)
        {
            Vector3d dir = edge.Direction;
            dir.Unitize();

            Vector3d toRef = referencePoint - edge.From;
            if (Vector3d.Multiply(dir, toRef) < 0)
                dir.Reverse();

            // A positive gap shifts the target along the plane's normal and a negative one against
            // it, so the side the gap lies on depends on the plane's orientation.
            Vector3d normalOffset = plane.Normal * gap;
            plane.Translate(normalOffset);

            Line infiniteLine = new Line(edge.From, dir, 100000);
            double t;
            if (Rhino.Geometry.Intersect.Intersection.LinePlane(infiniteLine, plane, out t))
            {
                Point3d hit = infiniteLine.PointAt(t);
                return new Line(edge.From, hit);
            }
            return edge;
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Resources.Comma_Grasshopper_Components_Curve_FitPlanarCrv;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("8C57F0B8-B95B-43BB-9A7D-6A3B923DF465"); }
        }

        public override GH_Exposure Exposure => GH_Exposure.tertiary;
    }
}

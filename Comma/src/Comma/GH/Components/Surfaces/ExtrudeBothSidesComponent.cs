/*
 * Builds a surface by lofting two translated copies of an input curve, placed either on one side
 * of it or symmetrically around it, according to the chosen extrusion type. SolveInstance reads
 * the inputs and calls Extrude. When the direction input is zero, Extrude first estimates a normal
 * of the curve through DivideCurve, then scales the unitized direction by the length before moving
 * the copies.
 */
using Comma.GH.Components.Properties;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Rhino.Geometry;
using System;

namespace Comma.GH.Components.Surfaces
{
    public class ExtrudeBothSidesComponent : GH_Component
    {
        public ExtrudeBothSidesComponent()
          : base("Extrude Both Sides", "ExtrBS",
              "Extrude a curve or surface in both sides along a vector",
              "Comma", "Surface")
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curve", "C", "Curve to extrude", GH_ParamAccess.item);
            pManager.AddVectorParameter("Direction", "D", "Extrude direction. If none is provided, used the normal vector of input curve", GH_ParamAccess.item, Vector3d.Zero);
            pManager.AddNumberParameter("Length", "L", "Extrude length", GH_ParamAccess.item, 1000);

            // Named values turn the integer input into a picker; the stored integers must match
            // ExtrusionType, and any other value falls to the default branch, which behaves as
            // BothSides.
            pManager.AddIntegerParameter("Both Sides", "B", "Extrusion type", GH_ParamAccess.item, (int)ExtrusionType.BothSides);
            var bsParam = pManager[3] as Param_Integer;
            bsParam.AddNamedValue("One side", (int)ExtrusionType.OneSide);
            bsParam.AddNamedValue("Both sides, same length", (int)ExtrusionType.BothSidesSameLength);
            bsParam.AddNamedValue("Both sides, length/2", (int)ExtrusionType.BothSides);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddBrepParameter("Extrusion", "E", "Extrusion result", GH_ParamAccess.item);
        }

        private enum ExtrusionType : int
        {
            OneSide = 0,
            BothSidesSameLength = 1,
            BothSides = 2,
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Curve Crv = null;
            Vector3d Dir = Vector3d.Unset;
            double Len = 1000;
            int BS = (int)ExtrusionType.BothSides;

            if (!DA.GetData(0, ref Crv)) { return; }
            if (!DA.GetData(1, ref Dir)) { return; }
            if (!DA.GetData(2, ref Len)) { return; }
            if (!DA.GetData(3, ref BS)) { return; }

            if (!Crv.IsValid || Crv == null) return;

            ExtrusionType ext_type = (ExtrusionType)BS;
            Brep brep = Extrude(Crv, Dir, Len, ext_type);
            DA.SetData(0, brep);
        }

        private Brep Extrude(Curve Crv, Vector3d Dir, double Len, ExtrusionType BS)
        {
            // A zero direction, which is also the input's default, means the curve's own normal is
            // estimated instead; the centre point DivideCurve returns as well is not needed here.
            if (Dir.IsZero)
            {
                Point3d centerPoint = Point3d.Unset;
                _ = DivideCurve(Crv, 100, out centerPoint, out Dir);
            }
            // A straight curve has no normal, and a zero length leaves the two curves on each other,
            // so there is nothing to loft.
            if (Dir.IsTiny() || Len == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Extrusion vector is zero: set a length, and a direction for a straight curve.");
                return null;
            }
            // Example with Len = 1000: OneSide spans 0 to 1000 from the curve, BothSidesSameLength
            // spans -1000 to 1000, and BothSides halves the vector to span -500 to 500; a negative
            // length points the extrusion the other way.
            Dir.Unitize();
            Dir *= Len;

            Brep brep = null;
            var crv0 = Crv.DuplicateCurve();
            var crv1 = Crv.DuplicateCurve();

            switch (BS)
            {
                case ExtrusionType.OneSide:
                    crv1.Translate(Dir);
                    // OneSide lofts the input curve itself to its moved copy; in every case only
                    // the first brep of the loft result is kept.
                    brep = Brep.CreateFromLoft(new[] { Crv, crv1 }, Point3d.Unset, Point3d.Unset, Rhino.Geometry.LoftType.Normal, false)[0];
                    break;
                case ExtrusionType.BothSidesSameLength:
                    crv1.Translate(Dir);
                    crv0.Translate(-Dir);
                    brep = Brep.CreateFromLoft(new[] { crv1, crv0 }, Point3d.Unset, Point3d.Unset, Rhino.Geometry.LoftType.Normal, false)[0];
                    break;
                case ExtrusionType.BothSides:
                default:
                    Dir /= 2;
                    crv1.Translate(Dir);
                    crv0.Translate(-Dir);
                    brep = Brep.CreateFromLoft(new[] { crv1, crv0 }, Point3d.Unset, Point3d.Unset, Rhino.Geometry.LoftType.Normal, false)[0];
                    break;
            }
            // Faces are split where the surface has a tangent break, so a kinked curve such as a
            // polyline yields one face per straight run.
            brep.Faces.SplitFacesAtTangents();
            return brep;
        }

        /// <summary>
        /// Each of the first Count division points is paired with the point halfway along the list,
        /// and its tangent is crossed with the unit chord to that point. The cross products are
        /// averaged into an approximate normal, and center is the average of the points. Example:
        /// on a counter-clockwise unit circle in the XY plane, the point (1,0) has tangent (0,1,0)
        /// and chord direction (-1,0,0), and their cross product is (0,0,1). A straight line has
        /// tangents parallel to every chord, so it gives a zero normal, which Extrude reports as an
        /// error.
        /// </summary>
        private double[] DivideCurve(Curve Crv, int Count, out Point3d center, out Vector3d normal)
        {
            // A closed curve gives Count parameters and an open one Count + 1, because its end is
            // included; the loop reads only the first Count of them.
            var parameters = Crv.DivideByCount(Count, true);
            center = new Point3d();
            normal = new Vector3d();

            int halfway = Count / 2;
            for (int i = 0; i < Count; i++)
            {
                int j = (i + halfway) % Count;
                var t = parameters[i];
                var pt = Crv.PointAt(t);
                center += pt;
                var tangent = Crv.TangentAt(t);
                var vec = Crv.PointAt(parameters[j]) - pt;

                vec.Unitize();
                normal += Vector3d.CrossProduct(tangent, vec);
            }
            center /= parameters.Length;
            normal /= parameters.Length;
            return parameters;
        }


        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Resources.Comma_Curve_ExtrudeBothSide;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("04218F81-4EAC-44EE-AE4A-CC387D6C4FE1"); }
        }
    }
}

using Comma.GH.Components.Properties;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Comma.GH.Components.Planes
{
    /// <summary>
    /// Solve perpendicular horizontal frame relative to curve parameterisation
    /// </summary>
    public class PHPlaneComponent : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PHPlaneComponent"/> class.
        /// </summary>
        public PHPlaneComponent()
          : base("Perp and Horizontal Frame", "P&HFrame", "Solve the perpendicular and horizontal frame by target curve division length", "Comma", "Plane")
        { }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curve", "C", "Curve to evaluate", GH_ParamAccess.item);
            // The default of 1000 is in model units.
            pManager.AddNumberParameter("Length", "L", "Target curve division length to approximate.", GH_ParamAccess.item, 1000.0);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddPlaneParameter("Frame", "F", "Perpendicular and horizontal curve frame", GH_ParamAccess.list);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">
        /// The DA object is used to retrieve from inputs and store in outputs.
        /// </param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            //inits
            Curve curve = null;
            Double L = 1000.0;

            //check inputs

            if (!DA.GetData(0, ref curve)) return;
            if (!DA.GetData(1, ref L)) return;


            //check validity
            if (!curve.IsValid || curve == null) return;


            var planeList = new List<Plane>();
            // Falls back to 1e-3 when no document is active.
            var tol = RhinoDoc.ActiveDoc?.ModelAbsoluteTolerance ?? 1e-3;

            //evaluate for divisions
            int divisions = Math.Max(1, (int)Math.Floor(curve.GetLength() / L));

            // The division count comes from the 3D length, but the split is made on the plan
            // projection, so spacing is even in plan. Example: length 4500 and L 1000 give 4
            // divisions and 5 points on an open curve.
            var flatCurve = Curve.ProjectToPlane(curve, Plane.WorldXY);
            var points = new Point3d[] { };

            // With end points included, points[i] is the plan point at divPars[i].
            var divPars = flatCurve?.DivideByCount(divisions, true, out points);
            // A vertical curve has no plan extent, so projection or division gives nothing.
            if (divPars == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Curve cannot be divided in plan.");
                return;
            }

            for (int i = 0; i < divPars.Length; i++)
            {
                var t = divPars[i];

                var flatPt = points[i];
                var zPt = Point3d.Unset;
                var line = new Line(flatPt, Vector3d.ZAxis);

                // Lifts each plan point back onto the original curve by intersecting it with the
                // vertical line through that point. Only the first intersection event is used.
                zPt = Intersection.CurveLine(curve, line, tol, tol)[0].PointA;

                // The plan tangent has no Z, so its cross product with Z is horizontal and
                // perpendicular to the curve in plan.
                var xax = Vector3d.CrossProduct(flatCurve.TangentAt(t), Vector3d.ZAxis);

                //construct plane
                var plane = new Plane(zPt, xax, Vector3d.ZAxis);

                //add to list
                planeList.Add(plane);
            }

            //set outputs
            DA.SetDataList(0, planeList);
        }


        /// <summary>
        /// Provides the icon for the component.
        /// </summary>
        protected override Bitmap Icon => Resources.Comma_Grasshopper_Components_Plane_PHFrame;
        public override Guid ComponentGuid => new Guid("85436F14-70E3-4FFF-A113-DA0CB18DDFCF");
    }



}

using Comma.GH.Components.Properties;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Comma.GH.Components.Planes
{
    /// <summary>
    /// Solve perpendicular horizontal frame relative to curve parameterisation
    /// </summary>
    public class PHAtTComponent : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PHAtTComponent"/> class.
        /// </summary>
        public PHAtTComponent()
          : base("Perp and Horizontal Frame at t", "P&HFrameAtT", "Solve the perpendicular and horizontal frame at a specified curve parameter", "Comma", "Plane")
        { }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curve", "C", "Curve to evaluate", GH_ParamAccess.item);
            pManager.AddNumberParameter("Parameter", "t", "Parameter on curve domain to evaluate", GH_ParamAccess.item);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddPlaneParameter("Frame", "F", "Perpendicular and horizontal curve frame at {t}", GH_ParamAccess.item);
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
            Double t = 0.0;

            //check inputs

            if (!DA.GetData(0, ref curve)) return;
            if (!DA.GetData(1, ref t)) return;


            //check validity
            if (!curve.IsValid || curve == null) return;

            //create list
            List<Double> tList = new List<Double>();

            // The ends of the curve's domain are the lower and upper bounds for t.
            Double tStart = curve.Domain.T0;
            Double tEnd = curve.Domain.T1;

            tList.Add(tStart);
            tList.Add(tEnd);

            // Index 1 is the middle entry once t is inserted and sorted. With t equal to tEnd,
            // only two entries exist and index 1 is the end frame.
            int frameIndex = 1;

            //evaluate for divisions

            if (t > tStart && t < tEnd)
            {
                tList.Add(t);
                tList.Sort();
            }
            else if (t == tStart)
            {
                // t at the start takes the first frame directly.
                frameIndex = 0;
            }
            else if (t < tStart || t > tEnd)
            {

                // An out-of-range t only warns and sets no output.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Parameter outside of domain");
                return;
            }

            // Frames are solved across the whole list, so the frame at t is computed together with
            // the start frame.
            var perps = curve.GetPerpendicularFrames(tList)[frameIndex];

            var zAx = Vector3d.ZAxis;

            Double x;
            Double y;
            // x and y are world Z's coordinates in the frame's own axes, taken one unit above the
            // origin.
            perps.ClosestParameter(perps.Origin + zAx, out x, out y);

            // Example: Z along the frame X gives x = 1, y = 0, so atan2 is π/2 and theta is 0. Z
            // along the frame Y gives theta = π/2.
            var theta = (Math.PI / 2) - Math.Atan2(x, y);

            perps.Rotate(theta, perps.Normal, perps.Origin);

            // Y is built from world Z, so the output frame stands upright.
            Plane planeOut = new Plane(perps.Origin, perps.YAxis, zAx);

            DA.SetData(0, planeOut);
        }


        /// <summary>
        /// Provides the icon for the component.
        /// </summary>
        protected override Bitmap Icon => Resources.Comma_Grasshopper_Components_Plane_PHFrameAtT;
        public override Guid ComponentGuid => new Guid("44001B0C-917B-47F8-BA44-7E6AC8A40916");
    }



}

using Comma.Core;
using Comma.GH.Components.Properties;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;




namespace Comma.GH.Components.Planes
{
    /// <summary>
    /// Tween between two input planes
    /// </summary>
    public class TweenPlaneComponent : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TweenPlaneComponent"/> class.
        /// </summary>
        public TweenPlaneComponent()
          : base("Tween Plane", "TwPl", "Tween between two planes", "Comma", "Plane")
        { }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddPlaneParameter("Plane A", "A", "Start plane", GH_ParamAccess.item);
            pManager.AddPlaneParameter("Plane B", "B", "End plane", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Count", "C", "Number of tween planes", GH_ParamAccess.item, 1);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddPlaneParameter("Plane", "Pl", "Interpolated planes", GH_ParamAccess.list);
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
            Plane pA = Plane.Unset;
            Plane pB = Plane.Unset;
            Int32 c = 1;
            //check inputs

            if (!DA.GetData(0, ref pA)) return;
            if (!DA.GetData(1, ref pB)) return;
            if (!DA.GetData(2, ref c)) return;

            // This only warns. With c below 1 the loop never runs and an empty list is output.
            if (c < 1) AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Count must be at least 1.");


            // Maps A onto B; only its rotation part is turned into the end quaternion.
            var tXform = Transform.PlaneToPlane(pA, pB);

            var qEnd = QuatUtil.FromRotationTransform(tXform);

            //calc list
            var pList = new List<Plane>(Math.Max(0, c));
            var qIdentity = new Quaternion(0, 0, 0, 1);
            var dirA0 = pA.XAxis;
            var dirA1 = pA.YAxis;

            // Runs from 1 to c, so A and B themselves are never output, only the planes between
            // them.
            for (int i = 1; i <= c; i++)
            {
                // Example: c = 3 gives u = 0.25, 0.5, 0.75.
                double u = (double)i / (c + 1);
                // Origins move in a straight line while the axes turn by slerp.
                var position = pA.Origin + (pB.Origin - pA.Origin) * u;
                var qW = QuatUtil.Slerp(qIdentity, qEnd, u);
                // A's axes are turned by the partial rotation for this step.
                var xDir = QuatUtil.Rotate(qW, dirA0);
                var yDir = QuatUtil.Rotate(qW, dirA1);

                pList.Add(new Plane(position, xDir, yDir));
            }

            //set outputs
            DA.SetDataList(0, pList);
        }


        /// <summary>
        /// Provides the icon for the component.
        /// </summary>
        protected override Bitmap Icon => Resources.Comma_Grasshopper_Components_Plane_TweenPlane;
        public override Guid ComponentGuid => new Guid("D46CEAAC-32CE-4226-BC7D-0ABD6C76B958");

        public override GH_Exposure Exposure => GH_Exposure.secondary;
    }



}

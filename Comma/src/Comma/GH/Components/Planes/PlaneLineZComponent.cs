using Comma.GH.Components.Properties;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Drawing;

namespace Comma.GH.Components.Planes
{
    /// <summary>
    /// Create plane from line and global Z
    /// </summary>
    public class PlaneLineZComponent : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PlaneLineZComponent"/> class.
        /// </summary>
        public PlaneLineZComponent()
          : base("Line + Z", "LnZ", "Create a plane from a line and global Z", "Comma", "Plane")
        { }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Origin is the line midpoint; X follows the line direction.
            pManager.AddLineParameter("Line", "L", "Line constraint. Plane origin will be at line middlepoint." +
                "Plane X-axis will be parallel to line direction.", GH_ParamAccess.item);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddPlaneParameter("Plane", "Pl", "Plane definition", GH_ParamAccess.item);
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
            Line line = Line.Unset;
            //check inputs

            if (!DA.GetData(0, ref line)) return;

            //validity check
            if (!line.IsValid) return;

            // 0.5 is the midpoint in the line's normalized parameter.
            var t = 0.5;
            // X follows the line and Y comes from world Z, so the plane is vertical and contains
            // the line. A line parallel to Z leaves both axes parallel.
            var pt = line.PointAt(t);

            //construct plane
            var plane = new Plane(pt, line.Direction, Vector3d.ZAxis);

            //set outputs
            DA.SetData(0, plane);
        }


        /// <summary>
        /// Provides the icon for the component.
        /// </summary>
        protected override Bitmap Icon => Resources.Comma_Grasshopper_Components_Plane_LineZ;
        public override Guid ComponentGuid => new Guid("4523B026-8475-43AA-A632-0A8A55C3B777");
    }



}

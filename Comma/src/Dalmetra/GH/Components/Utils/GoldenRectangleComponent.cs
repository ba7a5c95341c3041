/*
 * Builds a rectangle on a plane from an X interval, with a Y height equal to the X length divided
 * by CommaConstant.PHI. The X extent follows the interval as given, and the Y extent is centred on
 * the plane origin. Intervals shorter than the document tolerance are rejected with an error.
 */
using System;
using System.Drawing;
using Comma.Core;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Dalmetra.GH.Components.Utils
{
    public class GoldenRectangleComponent : GH_Component
    {
        public GoldenRectangleComponent()
          : base("Golden Rectangle", "GoldRec",
                 "Creates a golden-ratio rectangle on a plane from an X interval.",
                 "Dalmetra", "Util")
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPlaneParameter("Plane", "P", "Rectangle base plane", GH_ParamAccess.item, Plane.WorldXY);
            pManager.AddIntervalParameter("X Size", "X", "Dimensions of rectangle in plane X direction.", GH_ParamAccess.item, new Interval(-1000, 1000));
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddRectangleParameter("Rectangle", "R", "Golden rectangle", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Plane plane = Plane.WorldXY;
            Rhino.Geometry.Interval xInt = new Rhino.Geometry.Interval(-1000, 1000);

            if (!DA.GetData(0, ref plane)) return;
            if (!DA.GetData(1, ref xInt)) return;

            // MakeIncreasing swaps a reversed interval, for example 500 to -500 becomes -500 to
            // 500, so the rectangle always runs along +X.
            xInt.MakeIncreasing();
            double length = Math.Abs(xInt.Length);
            double absTol = Rhino.RhinoDoc.ActiveDoc?.ModelAbsoluteTolerance ?? 0.01;
            if (length <= absTol)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "X Interval length must be greater than zero.");
                return;
            }

            // Example: the default interval -1000 to 1000 has length 2000. With PHI about 1.618,
            // the height is about 1236, so Y runs from about -618 to 618.
            double height = length / CommaConstant.PHI;

            // Y interval centered at 0 for a nice rectangle on the plane
            Rhino.Geometry.Interval yInt = new Rhino.Geometry.Interval(-0.5 * height, 0.5 * height);

            // The rectangle is centred on the origin in Y only. In X it is centred only when the
            // input interval is symmetric about zero.
            Rhino.Geometry.Rectangle3d rect = new Rhino.Geometry.Rectangle3d(plane, xInt, yInt);
            DA.SetData(0, rect);
        }

        protected override System.Drawing.Bitmap Icon => Comma.GH.Components.Properties.Resources.Comma_Util_GoldenRectangle;
        public override Guid ComponentGuid => new Guid("057C064C-64B9-4F29-BCBE-52245963B61B");
        public override GH_Exposure Exposure => GH_Exposure.quarternary;
    }
}

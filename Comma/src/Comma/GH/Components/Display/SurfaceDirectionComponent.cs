/*
 * Shows the normal, and optionally the U and V directions, at the parametric centre of each input
 * surface as viewport arrows. SolveInstance runs once per surface and evaluates it at (0.5, 0.5)
 * after setting both domains to 0 to 1. It appends the results to a list that is emptied only on
 * the first iteration, so one solution gathers every surface. DrawViewportWires rescales the
 * arrows from the camera distance and surface size on each redraw.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;

using Rhino;
using Rhino.Display;
using Rhino.Geometry;

namespace Comma.GH.Components.Display
{
    public class SurfaceDirectionComponent : GH_Component
    {
        /// <summary>
        /// Values needed to redraw one surface's arrows without evaluating the surface again.
        /// </summary>
        private struct DisplaySurfaceDirection
        {
            public Surface surface;
            public Point3d point;
            public Vector3d normal;
            public Vector3d uVector;
            public Vector3d vVector;
            public bool showUV;
            public double surfaceDiagonal;
        }

        private readonly List<DisplaySurfaceDirection> _surfaces = new List<DisplaySurfaceDirection>();
        private BoundingBox _clipBox = BoundingBox.Empty;

        public SurfaceDirectionComponent()
          : base("Surface Direction", "SrfDir", "Display the normal of a surface", "Comma", "Display")
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddSurfaceParameter("Surface", "S", "Suface to display", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Show UV", "UV", "Display UV vectors", GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        { }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Clearing on later iterations would drop the surfaces gathered earlier in the same
            // solution.
            if (DA.Iteration == 0)
            {
                _surfaces.Clear();
                _clipBox = BoundingBox.Empty;
            }

            Surface surface = null;
            bool showUV = false;

            if (!DA.GetData("Surface", ref surface))
                return;

            if (!DA.GetData("Show UV", ref showUV))
                return;

            // With both domains set to 0 to 1, the parameters 0.5, 0.5 land in the middle of each
            // domain whatever the surface's own parameterization.
            surface.SetDomain(0, new Interval(0.0, 1.0));
            surface.SetDomain(1, new Interval(0.0, 1.0));

            if (surface != null
                && surface.Evaluate(
                    u: 0.5,
                    v: 0.5,
                    numberOfDerivatives: 1,
                    point: out Point3d pt,
                    derivatives: out var derivatives))
            {
                // The normal comes separately from NormalAt; the two derivatives from Evaluate are
                // the partial derivatives along U and V.
                Vector3d normal = surface.NormalAt(0.5, 0.5);
                // Calling Unitize on the array elements changes them in place, so the stored U and
                // V vectors have length 1 and the arrow length alone sets their drawn size.
                derivatives[0].Unitize();
                derivatives[1].Unitize();

                // The bounding box diagonal is kept so that arrow length can be capped relative to
                // surface size.
                double diagonal = surface.GetBoundingBox(false).Diagonal.Length;

                _surfaces.Add(new DisplaySurfaceDirection
                {
                    surface = surface,
                    point = pt,
                    normal = normal,
                    uVector = derivatives[0],
                    vVector = derivatives[1],
                    showUV = showUV,
                    surfaceDiagonal = diagonal
                });

                _clipBox.Union(surface.GetBoundingBox(false));
            }
        }

        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            base.DrawViewportWires(args);

            foreach (var ds in _surfaces)
            {
                try
                {
                    Point3d pt = ds.point;
                    Vector3d normal = ds.normal;
                    bool showUV = ds.showUV;
                    double surfaceDiagonal = ds.surfaceDiagonal;

                    Point3d cam = args.Viewport.CameraLocation;
                    Point3d target = args.Viewport.CameraTarget;
                    double dist = cam.DistanceTo(target);

                    // Arrow length is the smaller of a tenth of the camera-to-target distance and
                    // a fifth of the surface diagonal; at distance 100 and diagonal 20 it is
                    // min(10, 4) = 4.
                    double adaptiveBase = dist / 10.0;
                    double adaptiveForSurface = surfaceDiagonal / 5.0;
                    double arrowLength = Math.Min(adaptiveBase, adaptiveForSurface);

                    // The normal is drawn in blue; with Show UV on, U is drawn in red and V in
                    // green, all starting at the evaluated point.
                    var n = new Line(pt, pt + normal * arrowLength);
                    args.Display.DrawArrow(n, Color.Blue);

                    if (showUV)
                    {
                        var u = new Line(pt, pt + ds.uVector * arrowLength);
                        args.Display.DrawArrow(u, Color.Red);

                        var v = new Line(pt, pt + ds.vVector * arrowLength);
                        args.Display.DrawArrow(v, Color.Green);
                    }
                }
                catch { }
            }
        }

        public override BoundingBox ClippingBox => _clipBox;

        public override void ClearData()
        {
            base.ClearData();
            _surfaces.Clear();
            _clipBox = BoundingBox.Empty;
        }

        public override void RemovedFromDocument(GH_Document document)
        {
            base.RemovedFromDocument(document);
            _surfaces.Clear();
            _clipBox = BoundingBox.Empty;
        }

        protected override Bitmap Icon => Properties.Resources.Comma_Grasshopper_Components_Display_SurfaceDirection;
        public override Guid ComponentGuid => new Guid("C56CB9ED-4E0F-4B25-BF46-923BA92A817B");
        public override GH_Exposure Exposure => GH_Exposure.secondary;
    }
}

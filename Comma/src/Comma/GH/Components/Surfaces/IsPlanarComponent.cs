/*
 * Tests one curve or surface for planarity within a distance tolerance, and outputs a flag and the
 * fitted plane. The input is unwrapped to Rhino geometry. A curve is tested directly, as is a
 * surface or the face of a one-face Brep. Anything else stops with an error and sets no outputs.
 * The tolerance defaults to the active document's absolute tolerance, or 0.01 when no document is
 * open.
 */
using System;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;

namespace Comma.GH.Components.Surfaces
{
    public class IsPlanarComponent : GH_Component
    {
        public IsPlanarComponent() : base(
            "Is Planar",
            "IsPlanar",
            "Checks if a curve or surface is planar, accepting either type on a single input",
            "Comma",
            "Surface")
        {
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.Comma_Surface_IsPlanar;

        public override Guid ComponentGuid => new Guid("6E8E7B9E-3D1C-4F3E-9A2B-7C1D5E4A8F63");

        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("Geometry", "G", "Curve or surface to test for planarity", GH_ParamAccess.item);
            // The default value is taken when the inputs are registered, so a later change to the
            // document tolerance does not change it.
            pManager.AddNumberParameter("Tolerance", "T", "Distance tolerance", GH_ParamAccess.item, RhinoDoc.ActiveDoc?.ModelAbsoluteTolerance ?? 0.01);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddBooleanParameter("Planar", "P", "True if the geometry is planar", GH_ParamAccess.item);
            pManager.AddPlaneParameter("Plane", "Pl", "Fitted plane if planar", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            IGH_GeometricGoo? goo = null;
            // This is only a fallback, because the GetData call on index 1 overwrites it with the
            // input or the registered default.
            double tolerance = RhinoDoc.ActiveDoc?.ModelAbsoluteTolerance ?? 0.01;

            if (!DA.GetData(0, ref goo)) return;
            if (!DA.GetData(1, ref tolerance)) return;

            // ScriptVariable unwraps the goo into the Rhino geometry object, and a null goo gives
            // null here.
            var rhinoGeo = goo?.ScriptVariable();

            Curve? curve = rhinoGeo as Curve;
            Surface? surface = rhinoGeo as Surface;
            // A Brep with exactly one face is tested through that face, while a Brep with several
            // faces falls through to the error.
            if (surface == null && rhinoGeo is Brep brep && brep.Faces.Count == 1)
                surface = brep.Faces[0];

            bool planar;
            // TryGetPlane writes a plane even when it fails, so the Plane output is set to Unset for
            // non-planar input below.
            Plane plane = Plane.Unset;

            if (curve != null)
            {
                planar = curve.TryGetPlane(out plane, tolerance);
            }
            else if (surface != null)
            {
                planar = surface.TryGetPlane(out plane, tolerance);
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Input must be a curve or a surface.");
                return;
            }

            DA.SetData(0, planar);
            DA.SetData(1, planar ? plane : Plane.Unset);
        }
    }
}

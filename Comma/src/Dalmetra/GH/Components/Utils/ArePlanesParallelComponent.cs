/*
 * Two planes and an angle tolerance in degrees are reduced to a single relation code by comparing
 * the angle between the plane normals. The normals are first checked for near-zero length and
 * unitized. The angle is then tested against the tolerance for the aligned case before the
 * reversed case, and the result is 1, -1 or 0. Plane origins are never compared, so parallel
 * planes that are far apart still give 1 or -1.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Dalmetra.GH.Components.Utils
{
    public class ArePlanesParallelComponent : GH_Component
    {
        public ArePlanesParallelComponent()
          : base("Are Planes Parallel?", "PlParallel?",
                 "Checks if two planes are parallel within an angle tolerance.",
                 "Dalmetra", "Util")
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPlaneParameter("Plane A", "A", "First plane.", GH_ParamAccess.item);
            pManager.AddPlaneParameter("Plane B", "B", "Second plane.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Angle Tolerance", "ATol", "Angular tolerance in degrees (°)", GH_ParamAccess.item, Rhino.RhinoDoc.ActiveDoc?.ModelAngleToleranceDegrees ?? 1.0);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("Relation", "R", "1 = parallel & co-directional, -1 = parallel but opposite, 0 = not parallel.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Plane planeA = Plane.Unset;
            Plane planeB = Plane.Unset;
            double angleTolDeg = 1.0;

            if (!DA.GetData(0, ref planeA)) return;
            if (!DA.GetData(1, ref planeB)) return;
            if (!DA.GetData(2, ref angleTolDeg)) return;

            // Invalid planes produce an explicit 0 with a warning instead of an empty output.
            if (!planeA.IsValid || !planeB.IsValid)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "One or both planes are invalid.");
                DA.SetData(0, 0);
                return;
            }

            Vector3d normalA = planeA.Normal;
            Vector3d normalB = planeB.Normal;

            // IsTiny runs before Unitize here, so a near-zero normal is rejected before anything
            // tries to scale it.
            if (normalA.IsTiny() || normalB.IsTiny())
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "One or both plane normals are near zero.");
                DA.SetData(0, 0);
                return;
            }

            normalA.Unitize();
            normalB.Unitize();

            // A NaN or infinite tolerance falls back to a fixed 1°, not to the document's angle
            // tolerance.
            if (double.IsNaN(angleTolDeg) || double.IsInfinity(angleTolDeg)) angleTolDeg = 1.0;
            if (angleTolDeg < 0) angleTolDeg = 0.0;

            // The 90° cap keeps the aligned and reversed ranges from overlapping except at exactly
            // 90°. There the first branch wins and the result is 1.
            double angleTolRad = Rhino.RhinoMath.ToRadians(Math.Min(angleTolDeg, 90.0));
            double angleRad = Vector3d.VectorAngle(normalA, normalB); // [0, π]

            int result = 0;
            // Example with a 2° tolerance: normals 1.5° apart give 1, normals 178.5° apart give -1
            // because π − angle is 1.5°, and normals 45° apart give 0.
            if (angleRad <= angleTolRad)
            {
                result = 1; // co-directional (same orientation)
            }
            else if (Math.Abs(Math.PI - angleRad) <= angleTolRad)
            {
                result = -1; // opposite (anti-parallel)
            }
            else
            {
                result = 0; // not parallel
            }

            DA.SetData(0, result);
        }

        protected override System.Drawing.Bitmap Icon => Comma.GH.Components.Properties.Resources.Comma_Util_ArePlanesParallel;
        public override Guid ComponentGuid => new Guid("DB03D5E1-0CBA-4AD6-BFE4-51D7121391FE");
        public override GH_Exposure Exposure => GH_Exposure.tertiary;
    }
}

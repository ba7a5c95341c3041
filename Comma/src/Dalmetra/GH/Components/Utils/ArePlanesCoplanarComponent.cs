/*
 * Three Grasshopper inputs go through a fixed chain of checks: read two planes and two tolerances,
 * clean the tolerances, compare the plane normals by angle, then measure how far B's origin lies
 * from plane A. Each check can end the solve early with relation 0. Only when both the angle test
 * and the distance test pass does the component output 1 for aligned normals or -1 for reversed
 * ones.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Dalmetra.GH.Components.Utils
{
    public class ArePlanesCoplanarComponent : GH_Component
    {
        public ArePlanesCoplanarComponent()
          : base("Are Planes Coplanar?", "Co-Planar?",
                 "Checks if two planes are co-planar within tolerance.",
                 "Dalmetra", "Util")
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPlaneParameter("Plane A", "A", "First vector.", GH_ParamAccess.item);
            pManager.AddPlaneParameter("Plane A", "B", "Second vector.", GH_ParamAccess.item);
            // The default tolerances are read from the active Rhino document once, when the inputs
            // are registered, and fall back to 0.01 when no document is open.
            pManager.AddNumberParameter("Tolerance", "Tol", "Distance tolerance", GH_ParamAccess.item, Rhino.RhinoDoc.ActiveDoc?.ModelAbsoluteTolerance ?? 0.01);
            pManager.AddNumberParameter("Angle Tolerance", "ATol", "Angular tolerance in degrees (°)", GH_ParamAccess.item, Rhino.RhinoDoc.ActiveDoc?.ModelAngleToleranceDegrees ?? 1.0);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("Relation", "R", "1 = coplanar & co-direction (normals aligned), -1 = coplanar & opposite (normals reversed), 0 = not coplanar.", GH_ParamAccess.item);
        }

        /// <summary>
        /// If any GetData call fails, the solve returns before SetData, so the output stays empty
        /// rather than 0.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Plane planeA = Plane.Unset;
            Plane planeB = Plane.Unset;
            double absTol = 0.01;
            double angleTolDeg = 1.0;

            if (!DA.GetData(0, ref planeA)) return;
            if (!DA.GetData(1, ref planeB)) return;
            if (!DA.GetData(2, ref absTol)) return;
            if (!DA.GetData(3, ref angleTolDeg)) return;

            // Basic validity
            if (!planeA.IsValid || !planeB.IsValid)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "One or both planes are invalid; returning 0 (not coplanar).");
                DA.SetData(0, 0);
                return;
            }

            // Sanitize tolerances
            if (double.IsNaN(absTol) || double.IsInfinity(absTol)) absTol = (Rhino.RhinoDoc.ActiveDoc?.ModelAbsoluteTolerance ?? 0.01);
            // NaN or infinite tolerances take the document value, and negative ones become 0,
            // which means only exact equality passes.
            if (absTol < 0) absTol = 0.0;

            if (double.IsNaN(angleTolDeg) || double.IsInfinity(angleTolDeg)) angleTolDeg = (Rhino.RhinoDoc.ActiveDoc?.ModelAngleToleranceDegrees ?? 1.0);
            if (angleTolDeg < 0) angleTolDeg = 0.0;

            // Convert angle tolerance to radians for normal comparison
            double angleTolRad = Rhino.RhinoMath.ToRadians(Math.Min(angleTolDeg, 90.0)); // cap at 90°

            // Normals
            Vector3d normalA = planeA.Normal;
            normalA.Unitize();
            Vector3d normalB = planeB.Normal;
            normalB.Unitize();

            // If normals are nearly zero, bail
            if (normalA.IsTiny() || normalB.IsTiny())
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "One or both plane normals are near-zero; returning 0 (not coplanar).");
                DA.SetData(0, 0);
                return;
            }

            // Parallel (or anti-parallel) check
            double angleRad = Vector3d.VectorAngle(normalA, normalB);                 // [0, π]
            // Example with a 1° tolerance (about 0.01745 rad): normals 179.5° apart give |π −
            // angle| ≈ 0.0087 rad, so they pass as anti-parallel.
            bool isParallelOrAnti = angleRad <= angleTolRad || Math.Abs(Math.PI - angleRad) <= angleTolRad;

            if (!isParallelOrAnti)
            {
                // Early out: not coplanar if normals aren't parallel within angle tolerance
                DA.SetData(0, 0);
                return;
            }

            // Distance from B's origin to plane A
            // (This is the canonical coplanarity test.)
            double distanceToA = Math.Abs(planeA.DistanceTo(planeB.Origin));
            if (distanceToA > absTol)
            {
                DA.SetData(0, 0);
                return;
            }

            // Direction relationship: with normals if angle ≤ tol, against if anti-parallel
            bool withNormals = angleRad <= angleTolRad;

            DA.SetData(0, withNormals ? 1 : -1);
        }

        protected override System.Drawing.Bitmap Icon => Comma.GH.Components.Properties.Resources.Comma_Util_ArePlanesCoplanarParallel;
        public override Guid ComponentGuid => new Guid("3331875A-FF0F-4E02-A4A2-DA2C4B37890F");
        public override GH_Exposure Exposure => GH_Exposure.tertiary;
    }
}

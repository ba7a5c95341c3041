/*
 * Two vectors and an angle tolerance in degrees become a relation code: 1 for the same direction,
 * -1 for opposite directions, 0 otherwise. Near-zero vectors are rejected with a warning. The
 * remaining vectors are unitized, and the angle between them is compared against the capped
 * tolerance, first for the aligned case and then for the reversed case.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Dalmetra.GH.Components.Utils
{
    public class AreVectorsParallelComponent : GH_Component
    {
        public AreVectorsParallelComponent()
          : base("Are Vectors Parallel?", "VecParallel?",
                 "Checks if two vectors are parallel within an angle tolerance.",
                 "Dalmetra", "Util")
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddVectorParameter("Vector A", "A", "First vector.", GH_ParamAccess.item);
            pManager.AddVectorParameter("Vector B", "B", "Second vector.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Angle Tolerance", "ATol", "Angular tolerance in degrees (°)", GH_ParamAccess.item, Rhino.RhinoDoc.ActiveDoc?.ModelAngleToleranceDegrees ?? 1.0);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("Relation", "Rel", "1 = parallel & co-directional, -1 = parallel but opposite, 0 = not parallel.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Vector3d vectorA = Vector3d.Unset;
            Vector3d vectorB = Vector3d.Unset;
            double angleTolDeg = 1.0;

            if (!DA.GetData(0, ref vectorA)) return;
            if (!DA.GetData(1, ref vectorB)) return;
            // If any GetData call fails, the solve returns early and leaves the output empty
            // instead of 0.
            if (!DA.GetData(2, ref angleTolDeg)) return;

            // A zero vector has no direction, so it gives 0 with a warning instead of whatever
            // angle VectorAngle would return.
            if (vectorA.IsTiny() || vectorB.IsTiny())
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "One or both vectors are near-zero length; treating as not parallel.");
                DA.SetData(0, 0);
                return;
            }

            vectorA.Unitize();
            vectorB.Unitize();

            // Only negative tolerances are corrected here; a NaN tolerance is passed on unchanged
            // to the angle comparisons.
            if (angleTolDeg < 0) angleTolDeg = 0.0;
            // With the cap, a 90° tolerance accepts every pair of vectors, and perpendicular
            // vectors fall into the aligned branch.
            double angleTolRad = Rhino.RhinoMath.ToRadians(Math.Min(angleTolDeg, 90.0)); // cap at 90°

            double angleRad = Vector3d.VectorAngle(vectorA, vectorB); // [0, π]

            int result = 0;
            // Example with a 1° tolerance: vectors (1,0,0) and (-1,0.01,0) are about 179.4° apart,
            // so π − angle ≈ 0.6° and the result is -1.
            if (angleRad <= angleTolRad)
            {
                result = 1; // co-directional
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

        protected override System.Drawing.Bitmap Icon => Comma.GH.Components.Properties.Resources.Comma_Util_AreVectorsParallel;
        public override Guid ComponentGuid => new Guid("4A736512-CEA7-4B24-A6CE-2CE4A07D12A5");
        public override GH_Exposure Exposure => GH_Exposure.tertiary;
    }
}

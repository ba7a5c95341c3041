/*
 * Orients a curve, line or vector so it points along +X, leaving it as is when it already does.
 * SolveInstance unwraps the generic input and tries curve, then line, then vector. It reverses or
 * negates the value when its angle to the X axis is at least 90 degrees.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System;
using System.Drawing;

namespace Comma.GH.Components.Curves
{
    public class FlipXComponent : GH_Component
    {
        public FlipXComponent()
          : base("FlipX", "FX",
              "Flip a curve using vector unit X guide",
              "Comma", "Curve")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Input", "I", "Curve, Line, or Vector to flip",
                GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Output", "O", "Flipped curve, line, or vector",
                GH_ParamAccess.item);
        }

        /// <summary>
        /// ScriptVariable unwraps the Grasshopper wrapper into the plain RhinoCommon value. If it
        /// throws, sv stays null and only the GH_Vector test below can still match.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            IGH_Goo goo = null;
            if (!DA.GetData(0, ref goo)) return;

            object sv = null;
            try { sv = goo?.ScriptVariable(); }
            catch { sv = null; }

            // ----- Curve -----
            if (sv is Curve crv)
            {
                if (!crv.IsValid)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Curve is not valid"); //Invalid
                    return;
                }

                Vector3d axis = Vector3d.XAxis;
                // Only the chord from start to end point decides the direction, so bends along the
                // curve are ignored. Example: chord (-2, 1, 0) makes about 153 degrees with X, so
                // the curve is reversed.
                Vector3d dir = crv.PointAtEnd - crv.PointAtStart;

                // Because the test is >=, a chord exactly perpendicular to X is also reversed.
                if (Vector3d.VectorAngle(dir, axis) >= Math.PI * 0.5) // Pi/2 check
                    crv.Reverse();

                DA.SetData(0, crv);
                return;
            }

            // ----- Line -----
            if (sv is Line ln)
            {
                // Line is a value type, so the swapped copy is assigned back to ln before output.
                Vector3d axis = Vector3d.XAxis;

                // Flip so the direction points toward +X if it’s pointing away
                if (Vector3d.VectorAngle(ln.Direction, axis) >= Math.PI * 0.5)
                    ln = new Line(ln.To, ln.From);

                DA.SetData(0, ln);
                return;
            }

            // ----- Vector -----
            Vector3d vec = Vector3d.Unset;

            // A vector arrives through ScriptVariable or, failing that, read directly from a
            // GH_Vector.
            if (sv is Vector3d v3d)
                vec = v3d;
            else if (goo is GH_Vector ghVec)
                vec = ghVec.Value;

            // Unset, invalid and near-zero vectors fall through to the warning, as do inputs of
            // any other type.
            if (vec.IsValid && !vec.IsTiny())
            {
                Vector3d axis = Vector3d.XAxis;

                if (Vector3d.VectorAngle(vec, axis) >= Math.PI * 0.5)
                    vec = -vec;

                DA.SetData(0, vec);
                return;
            }

            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input must be a Curve, Line, or Vector3d");
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.Comma_Grasshopper_Components_Curve_FlipX;

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        public override Guid ComponentGuid => new Guid("766B2E78-0347-43AD-BE14-A88FB86B8FE7");
    }
}

/*
 * Picks the faces of a brep whose normal, taken at the middle of their parameter domain, lies
 * within an angle tolerance of a given direction; Cull mode picks the faces that don't. The mode
 * is chosen from a right-click radio menu, saved with the document under the FaceMode key and
 * shown as the component message, and changing it re-runs the solution. SolveInstance reads and
 * normalizes the direction and tolerance, tests each face through WithinAngle, and outputs the
 * duplicated faces with their indices in the source brep.
 */
using Comma.GH.Components.Properties;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace Comma.GH.Components.Surfaces
{
    public class FaceFromDirectionComponent : GH_Component
    {
        protected enum FaceMode { Normal, Cull }
        /// <summary>
        /// Selection mode shared by SolveInstance, the menu and serialization; it starts as Normal,
        /// the first enum member.
        /// </summary>
        protected FaceMode _mode;
        public FaceFromDirectionComponent()
          : base("Face From Direction", "FFromDir",
              "Extract face from a brep by given direction",
              "Comma", "Surface")
        {
            // Shows the starting mode on the component at once, before any solve.
            SetCustomMessage();
        }


        #region Serializing
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // The mode is stored as its integer value, so the order of the enum members is part of
            // the saved file format.
            writer.SetInt32("FaceMode", (int)_mode);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            int modeIndex = 0;
            // A file without the key leaves modeIndex at 0, which reads as Normal; the message is
            // refreshed because the mode may have changed.
            reader.TryGetInt32("FaceMode", ref modeIndex);
            _mode = (FaceMode)modeIndex;
            SetCustomMessage();

            return base.Read(reader);
        }
        #endregion




        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBrepParameter("Brep", "B", "Brep for face extraction", GH_ParamAccess.item);
            pManager.AddVectorParameter("Direction", "D", "Directions to filter", GH_ParamAccess.item,Vector3d.ZAxis);
            pManager.AddAngleParameter("Angle", "A", "Direction angle tolerance", GH_ParamAccess.item,0);
            pManager.AddBooleanParameter("Reverse", "R", "Reverse the direction", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("Both", "B", "Both directions", GH_ParamAccess.item,false);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddBrepParameter("Faces", "F", "Found faces", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Indices", "i", "Face indices", GH_ParamAccess.list);

        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Brep brep = null;
            Vector3d targetDir = Vector3d.Unset;
            double angleTol = 0.0;
            bool reversed = false; 
            bool isBoth =false;

            if (!DA.GetData(0, ref brep)) return;
            if (!DA.GetData(1, ref targetDir)) return;
            bool hasAngle = DA.GetData(2, ref angleTol);
            DA.GetData(3, ref reversed);
            DA.GetData(4, ref isBoth);

            if (brep == null || !brep.IsValid)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid Brep.");
                return;
            }

            if (!targetDir.IsValid || targetDir.IsTiny())
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Direction vector must be non-zero.");
                return;
            }
            targetDir.Unitize();

            // Reverse turns the wanted direction round, so with the default Z axis the
            // downward-facing faces are picked; Both also accepts the opposite of whichever
            // direction results.
            if (reversed)
                targetDir.Reverse();

            if (!hasAngle)
            {
                // Without an angle value, the document's angle tolerance is used.
                angleTol = DocumentAngleTolerance();
            }
            else
            {
                // When the angle input is set to degrees, its value arrives in degrees and is
                // converted here to the radians that VectorAngle returns.
                var numParam = Params.Input[2] as Param_Number;
                if (numParam != null && numParam.UseDegrees)
                {
                    angleTol = Rhino.RhinoMath.ToRadians(angleTol);
                }
            }
            // A floor of 0.01° keeps a zero tolerance from rejecting faces that are parallel to
            // the direction but off by rounding. Example: with direction Z and angle 0, a top face
            // with normal (0,0,1) has angle 0 and is picked, while a bottom face with (0,0,-1)
            // lies at π and is picked only when Both is set.
            angleTol = Math.Max(angleTol, Rhino.RhinoMath.ToRadians(0.01));

            List<Brep> pickedFaces =new List<Brep>();
            List<int> pickedIndices = new List<int>();

            for (int i = 0; i < brep.Faces.Count; i++)
            {
                var face = brep.Faces[i];
                // The normal is sampled once, at the middle of the face's U and V domains, so a
                // curved face is judged by that single point.
                double u = 0.5 * (face.Domain(0).T0 + face.Domain(0).T1);
                double v = 0.5 * (face.Domain(1).T0 + face.Domain(1).T1);

                Vector3d normal = face.NormalAt(u, v);
                if (!normal.IsValid || normal.IsTiny()) continue;

                bool matches = WithinAngle(normal, targetDir, angleTol) ||
                               (isBoth && WithinAngle(normal, -targetDir, angleTol));
                // Cull yields exactly the faces Normal mode would leave out, except that faces
                // with an invalid or tiny normal are skipped in both modes.
                if (_mode == FaceMode.Normal ? matches : !matches)
                {
                    pickedFaces.Add(face.DuplicateFace(true));
                    // Indices run parallel to the face list and refer to the face order of the
                    // source brep.
                    pickedIndices.Add(i);
                }

            }
            DA.SetDataList(0, pickedFaces);
            DA.SetDataList(1, pickedIndices);
        }


        private static bool WithinAngle(Vector3d n, Vector3d dir,double angleTol)
        {
            return Vector3d.VectorAngle(n, dir) <= angleTol;
        }

        #region Right Click Menu With Radio
        protected override void AppendAdditionalComponentMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);

            // The last argument checks the item, so the current mode shows as selected in the
            // menu.
            Menu_AppendItem(menu, "Normal", (s, e) => OnModeChanged(FaceMode.Normal),
                true, _mode == FaceMode.Normal);

            Menu_AppendItem(menu, "Cull", (s, e) => OnModeChanged(FaceMode.Cull),
                true, _mode == FaceMode.Cull);

        }
        private void OnModeChanged(FaceMode newMode)
        {
            // Picking the current mode again does nothing, so no extra solve is triggered.
            if (_mode != newMode)
            {
                _mode = newMode;
                SetCustomMessage();
                ExpireSolution(true);
            }
        }
        private void SetCustomMessage()
        {
            base.Message = _mode.ToString();
        }
        #endregion





        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Resources.Comma_Grasshopper_Components_Surface_FaceFromDirection;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("6946B96F-D28C-43E6-AD07-B68182A55835"); }
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;
    }
}

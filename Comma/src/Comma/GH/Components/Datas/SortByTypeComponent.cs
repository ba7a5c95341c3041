/*
 * Splits a list of Rhino geometry into per-type output lists, and also emits a list of type names
 * with one entry per input. A static table drives everything: which outputs exist, their order,
 * and which ones appear in Simple mode rather than Full. The mode is saved with the file and shown
 * as the component message. It is switched from the context menu, which adds or removes outputs in
 * place. SolveInstance then fills whichever outputs are present, matching each one to its table
 * row by name.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Comma.GH.Components.Properties;

namespace Comma.GH.Components.Datas
{
    /// <summary>
    /// Sorts a mixed list of Rhino objects into buckets by geometry type.
    /// Mode is user-selected via right-click menu (Simple / Full).
    /// </summary>
    public class SortByTypeComponent : GH_Component, IGH_VariableParameterComponent
    {
        private enum UiMode
        {
            Simple,
            Full
        }

        /// <summary>
        /// Row order is output order, and the simple flag marks the six rows kept in Simple mode:
        /// pt, crv, srf, brep, other and type. Names are used to find existing outputs, so each
        /// name must be unique.
        /// </summary>
        private static readonly (string key, string name, string nick, string desc, bool simple)[] Outputs = {
            ("pt",    "Points",        "pt",    "Point objects",                              true),
            ("crv",   "Curves",        "crv",   "Curve objects",                              true),
            ("srf",   "Surfaces",      "srf",   "Surface objects",                            true),
            ("brep",  "Breps",         "brep",  "Brep objects",                               true),
            ("mesh",  "Meshes",        "mesh",  "Mesh objects",                               false),
            ("txt",   "Text",          "txt",   "Text and TextDot objects",                   false),
            ("hatch", "Hatches",       "hatch", "Hatch objects",                              false),
            ("light", "Lights",        "light", "Light objects",                              false),
            ("block", "Blocks",        "block", "Block instance objects",                     false),
            ("extr",  "Extrusions",    "extr",  "Extrusion objects",                          false),
            ("other", "Other",         "other", "Unrecognized geometry types",                true),
            ("type",  "Type",          "type",  "Type name of each input object",             true),
        };

        /// <summary>
        /// Has no initializer, so it holds Simple until Read or the menu changes it, and a new
        /// component registers only the Simple outputs.
        /// </summary>
        private UiMode _mode;

        public SortByTypeComponent()
            : base("Sort By Type",
                   "SortByType",
                   "Sort Rhino objects into buckets by geometry type",
                   "Comma", "Data")
        {
            SetCustomMessage();
        }

        private bool IsShown(int i) => _mode == UiMode.Full || Outputs[i].simple;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("Objects", "rhObj",
                "Mixed Rhino objects to sort by type",
                GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            for (int i = 0; i < Outputs.Length; i++)
            {
                if (!IsShown(i)) continue;
                var o = Outputs[i];
                // The type row is the only text output; every other row carries geometry.
                if (o.key == "type")
                    pManager.AddTextParameter(o.name, o.nick, o.desc, GH_ParamAccess.list);
                else
                    pManager.AddGeometryParameter(o.name, o.nick, o.desc, GH_ParamAccess.list);
            }
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetInt32("UiMode", (int)_mode);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            int modeInt = 0;
            // A file with no stored mode loads as Full, unlike a newly placed component, which
            // starts as Simple.
            if (reader.TryGetInt32("UiMode", ref modeInt))
                _mode = (UiMode)modeInt;
            else
                _mode = UiMode.Full;
            SetCustomMessage();
            return base.Read(reader);
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            Menu_AppendSeparator(menu);
            // The last argument ticks the item for the current mode.
            Menu_AppendItem(menu, "Simple", (s, e) => OnModeChanged(UiMode.Simple), true, _mode == UiMode.Simple);
            Menu_AppendItem(menu, "Full", (s, e) => OnModeChanged(UiMode.Full), true, _mode == UiMode.Full);
        }

        private void OnModeChanged(UiMode mode)
        {
            // Picking the mode already in use returns early, with no undo record and no recompute.
            if (_mode == mode) return;
            // Recorded before any state changes.
            RecordUndoEvent("Sort By Type mode");
            _mode = mode;
            SetCustomMessage();

            // First pass drops outputs that are present but no longer shown; FindOutput runs again
            // for each row, so indices stay current after every removal.
            for (int i = Outputs.Length - 1; i >= 0; i--)
            {
                int idx = FindOutput(Outputs[i].key);
                if (!IsShown(i) && idx >= 0) Params.UnregisterOutputParameter(Params.Output[idx]);
            }

            // pos counts shown rows in table order, whether present or new, so each added output
            // lands at its table position. Simple to Full: pt, crv, srf and brep stay at 0 to 3,
            // mesh is inserted at 4, txt at 5 and so on up to extr at 9, leaving other at 10 and
            // type at 11.
            int pos = 0;
            for (int i = 0; i < Outputs.Length; i++)
            {
                if (!IsShown(i)) continue;
                if (FindOutput(Outputs[i].key) < 0)
                {
                    IGH_Param p;
                    p = Outputs[i].key == "type" ? new Param_String() : new Param_Geometry();
                    p.Name        = Outputs[i].name;
                    p.NickName    = Outputs[i].nick;
                    p.Description = Outputs[i].desc;
                    p.Access = GH_ParamAccess.list;
                    Params.RegisterOutputParam(p, pos);
                }
                pos++;
            }

            // Announces the new layout, then recomputes so the added outputs receive data.
            Params.OnParametersChanged();
            ExpireSolution(true);
        }

        private void SetCustomMessage() => Message = _mode.ToString();

        /// <summary>
        /// Matches by display name, not key, and returns -1 when the output is absent; First throws
        /// if the key is not in the table.
        /// </summary>
        private int FindOutput(string key)
        {
            var spec = Outputs.First(o => o.key == key);
            for (int i = 0; i < Params.Output.Count; i++)
                if (Params.Output[i].Name == spec.name) return i;
            return -1;
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var items = new List<IGH_GeometricGoo>();
            if (!DA.GetDataList(0, items)) return;

            // A bucket exists for every row, shown or not, so add can index by any key.
            var buckets = Outputs.ToDictionary(o => o.key, _ => new List<IGH_GeometricGoo>());
            var types = new List<string>();
            bool full = _mode == UiMode.Full;

            void add(string key, IGH_GeometricGoo obj, string typeName)
            {
                // In Simple mode, rows without the simple flag fold into other, but the real type
                // name is still recorded; a mesh goes to Other with type Mesh.
                if (!full && !Outputs.First(o => o.key == key).simple) key = "other";
                buckets[key].Add(obj);
                // types gets exactly one entry per input, in input order, so it lines up with the
                // input list rather than with any bucket.
                types.Add(typeName);
            }

            foreach (var item in items)
            {
                // A null input still adds a null entry to Other and the type null, which keeps
                // types aligned with the inputs.
                if (item == null) { add("other", null!, "null"); continue; }
                var sv = item.ScriptVariable();

                switch (sv)
                {
                    case Point3d _:
                    case Rhino.Geometry.Point _:
                        add("pt", item, "Point");
                        break;
                    // Extrusion derives from Surface in RhinoCommon, so this case must come before
                    // Surface or it could never match; Simple mode files extrusions with Breps.
                    case Extrusion _:
                        add(full ? "extr" : "brep", item, "Extrusion");
                        break;
                    case Curve _:
                        add("crv", item, "Curve");
                        break;
                    case Surface _:
                        add("srf", item, "Surface");
                        break;
                    case Brep _:
                        add("brep", item, "Brep");
                        break;
                    case Mesh _:
                        add("mesh", item, "Mesh");
                        break;
                    case TextEntity _:
                    case TextDot _:
                        add("txt", item, "Text");
                        break;
                    case Hatch _:
                        add("hatch", item, "Hatch");
                        break;
                    case Light _:
                        add("light", item, "Light");
                        break;
                    case InstanceReferenceGeometry _:
                        add("block", item, "Block");
                        break;
                    default:
                        // Takes the type name from the unwrapped object, or from the goo itself
                        // when ScriptVariable returns null.
                        add("other", item, sv?.GetType().Name ?? item.TypeName);
                        break;
                }
            }

            // Walks only the outputs actually present. An output whose name is not in the table
            // gets the default tuple with a null name and is skipped, and buckets for hidden rows
            // are discarded.
            for (int i = 0; i < Params.Output.Count; i++)
            {
                var spec = Outputs.FirstOrDefault(o => o.name == Params.Output[i].Name);
                if (spec.name == null) continue;
                if (spec.key == "type") DA.SetDataList(i, types);
                else DA.SetDataList(i, buckets[spec.key]);
            }
        }

        // IGH_VariableParameterComponent — params are fixed at 11+1, not user-editable.
        bool IGH_VariableParameterComponent.CanInsertParameter(GH_ParameterSide side, int index) => false;
        bool IGH_VariableParameterComponent.CanRemoveParameter(GH_ParameterSide side, int index) => false;
        IGH_Param IGH_VariableParameterComponent.CreateParameter(GH_ParameterSide side, int index) => null;
        bool IGH_VariableParameterComponent.DestroyParameter(GH_ParameterSide side, int index) => true;
        /// <summary>
        /// Nothing to refresh here, because OnModeChanged already sets name, nickname, description
        /// and access on each output it creates.
        /// </summary>
        void IGH_VariableParameterComponent.VariableParameterMaintenance() { }

        protected override Bitmap Icon => Resources.Comma_Data_SortByType;

        public override Guid ComponentGuid
        {
            // Grasshopper identifies the component in saved files by this value, so it must not
            // change.
            get { return new Guid("A2F3B4C5-D6E7-4F80-9A1B-2C3D4E5F6071"); }
        }

        public override GH_Exposure Exposure => GH_Exposure.quarternary;
    }
}

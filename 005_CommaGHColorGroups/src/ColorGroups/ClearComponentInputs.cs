using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Comma.GH.ColorGroups.ColorGroups
{
    public class ClearComponentInputs
    {
        /// <summary>
        /// Does nothing when both flags are false. Otherwise it works on the selected inputs, with
        /// selected groups expanded to their members.
        /// </summary>
        public void ClearSelectedInputs(bool clearPersistentData, bool disconnectWires)
        {
            if (!clearPersistentData && !disconnectWires) return;
            var doc    = Instances.ActiveCanvas?.Document;
            var canvas = Instances.ActiveCanvas;
            if (doc == null) return;
            var selected = doc.SelectedObjects();
            if (!selected.Any()) return;

            // Sets drop duplicates, so a param reached both through a group and directly is
            // cleared only once.
            var targetParams = new HashSet<IGH_Param>();
            var flatObjects  = new HashSet<IGH_DocumentObject>();

            // Top-level: groups expand to their members
            foreach (var obj in selected)
            {
                if (obj is GH_Group grp)
                    foreach (var member in grp.Objects())
                        flatObjects.Add(member);
                else
                    flatObjects.Add(obj);
            }

            // Second pass: components → their input params; standalone params → as-is
            foreach (var obj in flatObjects)
            {
                if (obj is IGH_Component comp)
                    targetParams.UnionWith(comp.Params.Input);
                else if (obj is IGH_Param p)
                    targetParams.Add(p);
            }
            // Stops here when the selection holds no components or params, for example only groups
            // with no such members.
            if (!targetParams.Any()) return;

            bool changed = false;
            foreach (var param in targetParams)
            {
                if (clearPersistentData && ClearPersistentDataForParam(param))
                    changed = true;
                if (disconnectWires && DisconnectWiresForParam(param))
                    changed = true;
            }

            // The solution is recomputed only when something actually changed.
            if (changed)
            {
                doc.NewSolution(false);
                canvas.Refresh();
            }
        }

        /// <summary>
        /// Returns true only if a value was actually cleared, so no-op calls do not force a
        /// recompute.
        /// </summary>
        private bool ClearPersistentDataForParam(IGH_Param param)
        {
            // Generic persistent data, found by reflection
            var paramType = param.GetType();
            // PersistentData is generic per param type, so it is reached by reflection rather than
            // through one shared interface.
            var pdCountProp = paramType.GetProperty("PersistentDataCount");
            if (pdCountProp != null && (int)pdCountProp.GetValue(param) > 0)
            {
                var pdProp = paramType.GetProperty("PersistentData");
                var pdIList = pdProp?.GetValue(param);
                var clearMethod = pdIList?.GetType().GetMethod("Clear");
                if (clearMethod != null)
                {
                    param.RecordUndoEvent("Clear Values");
                    clearMethod.Invoke(pdIList, null);
                    param.ExpireSolution(true);
                    param.ExpirePreview(true);
                    return true;
                }
            }

            // Special params that keep their values elsewhere
            switch (param)
            {
                // Only sliders not already at their minimum count as a change, so repeated clears
                // report nothing.
                case GH_NumberSlider slider when slider.Slider.Value != slider.Slider.Minimum:
                    slider.Slider.Value = slider.Slider.Minimum;
                    slider.ExpireSolution(true);
                    return true;

                case GH_Panel panel when !string.IsNullOrEmpty(panel.UserText):
                    panel.UserText = string.Empty;
                    panel.ExpireSolution(true);
                    return true;

                case GH_BooleanToggle toggle when toggle.Value:
                    toggle.Value = false;
                    toggle.ExpireSolution(true);
                    return true;

                case GH_ValueList valueList when valueList.FirstSelectedItem != null:
                    // An index of -1 is passed to clear the list's selection.
                    valueList.SelectItem(-1);
                    valueList.ExpireSolution(true);
                    return true;
            }
            return false;
        }

        private bool DisconnectWiresForParam(IGH_Param param)
        {
            // Params with no wires are skipped, so no empty undo record is created.
            if (param.SourceCount > 0)
            {
                param.RecordUndoEvent("Disconnect Wires");
                param.RemoveAllSources();
                param.ExpireSolution(true);
                return true;
            }
            return false;
        }
    }
}

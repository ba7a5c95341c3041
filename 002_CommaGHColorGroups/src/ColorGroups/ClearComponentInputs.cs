using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;

namespace Comma.GH.ColorGroups.ColorGroups;

/// <summary>
/// Clears stored values and/or removes incoming wires on the selected items, with groups treated as
/// their members.
/// </summary>
public class ClearComponentInputs
{
    public void ClearSelectedInputs(bool clearPersistentData, bool disconnectWires)
    {
        if (!clearPersistentData && !disconnectWires)
            return;

        GH_Document? document = Instances.ActiveCanvas?.Document;
        if (document is null)
            return;

        List<IGH_DocumentObject> selected = document.SelectedObjects();
        if (!selected.Any())
            return;

        HashSet<IGH_Param> targetedInputs = new HashSet<IGH_Param>();
        HashSet<IGH_DocumentObject> expanded = new HashSet<IGH_DocumentObject>();
        foreach (IGH_DocumentObject obj in selected)
        {
            // Groups are expanded one level; nested groups add neither their members nor any
            // inputs.
            if (obj is GH_Group grp)
            {
                foreach (IGH_DocumentObject member in grp.Objects())
                    expanded.Add(member);
            }
            else
            {
                expanded.Add(obj);
            }
        }

        foreach (IGH_DocumentObject obj in expanded)
        {
            // For components only input parameters are targeted; outputs are left untouched.
            if (obj is IGH_Component component)
            {
                targetedInputs.UnionWith(component.Params.Input);
            }
            else if (obj is IGH_Param param)
            {
                targetedInputs.Add(param);
            }
        }

        if (!targetedInputs.Any())
            return;

        bool changed = false;
        // A HashSet stops a parameter selected both directly and through a group from being
        // handled twice.
        foreach (IGH_Param param in targetedInputs)
        {
            if (clearPersistentData && ClearPersistentDataForParam(param))
                changed = true;
            if (disconnectWires && DisconnectWiresForParam(param))
                changed = true;
        }

        // The solution is re-run and the canvas redrawn only if something actually changed.
        if (changed)
        {
            document.NewSolution(false);
            Instances.ActiveCanvas.Refresh();
        }
    }

    private bool ClearPersistentDataForParam(IGH_Param param)
    {
        Type paramType = param.GetType();

        // Read through reflection because persistent data lives on generic parameter types that
        // have no shared non-generic member for it.
        PropertyInfo? countProp = paramType.GetProperty("PersistentDataCount");
        if (countProp != null && (int)countProp.GetValue(param)! > 0)
        {
            object? dataObj = paramType.GetProperty("PersistentData")?.GetValue(param);
            MethodInfo? clearMethod = dataObj?.GetType().GetMethod("Clear");
            if (clearMethod != null)
            {
                param.RecordUndoEvent("Clear Values");
                clearMethod.Invoke(dataObj, null);
                param.ExpireSolution(true);
                param.ExpirePreview(true);
                return true;
            }
        }

        // Special objects with no persistent data are reset to their default: slider to its
        // minimum, panel emptied, toggle off, value list with nothing selected.
        switch (param)
        {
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
                valueList.SelectItem(-1);
                valueList.ExpireSolution(true);
                return true;
        }

        return false;
    }

    private bool DisconnectWiresForParam(IGH_Param param)
    {
        // Parameters with no sources report no change, so they do not trigger a new solution.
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

/*
 * Clears the inputs of whatever is selected on the active Grasshopper canvas. Selected groups are
 * expanded to their recursive members, every input parameter of each selected component is
 * gathered, and selected standalone parameters are added directly. Each gathered parameter then
 * has its persistent data cleared, its wires removed, or both. The document re-solves and the
 * canvas redraws only when at least one parameter reports a change.
 */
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

public partial class ClearComponentInputs
{
    public void ClearSelectedInputs(bool clearPersistentData, bool disconnectWires)
    {
        // With both options off there is no work, so it returns before reading the canvas.
        if (!clearPersistentData && !disconnectWires)
            return;

        GH_Document? document = Instances.ActiveCanvas?.Document;
        if (document is null)
            return;

        List<IGH_DocumentObject> selected = document.SelectedObjects();
        if (!selected.Any())
            return;

        HashSet<IGH_Param> targetedInputs = new HashSet<IGH_Param>();
        // Sets remove duplicates: a component selected both directly and through a group, or a
        // parameter reached twice, is handled once.
        HashSet<IGH_DocumentObject> expanded = new HashSet<IGH_DocumentObject>();
        foreach (IGH_DocumentObject obj in selected)
        {
            // Groups are expanded with the members of their nested groups.
            if (obj is GH_Group grp)
            {
                foreach (IGH_DocumentObject member in grp.ObjectsRecursive())
                    expanded.Add(member);
            }
            else
            {
                expanded.Add(obj);
            }
        }

        foreach (IGH_DocumentObject obj in expanded)
        {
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
        foreach (IGH_Param param in targetedInputs)
        {
            if (clearPersistentData && ClearPersistentDataForParam(param))
                changed = true;
            if (disconnectWires && DisconnectWiresForParam(param))
                changed = true;
        }

        if (changed)
        {
            // Passing false does not expire every object, so only the parameters expired above and
            // their downstream objects recompute.
            document.NewSolution(false);
            Instances.ActiveCanvas.Refresh();
        }
    }

    private bool DisconnectWiresForParam(IGH_Param param)
    {
        // A parameter without sources returns false, so on its own it never triggers a new
        // solution.
        if (param.SourceCount > 0)
        {
            // The undo event is recorded before the sources are removed, so undo can restore the
            // wires.
            param.RecordUndoEvent("Disconnect Wires");
            param.RemoveAllSources();
            param.ExpireSolution(true);
            return true;
        }

        return false;
    }
}

/*
 * Copies the data currently flowing into the selected inputs into their stored internal data and
 * disconnects their wires. Run expands selected groups into their members and collects every input
 * of each selected component plus each selected standalone param. A HashSet removes duplicates,
 * and each param is passed to InternaliseParam. A single NewSolution(false) follows only if at
 * least one param changed, so a selection where nothing changed does not recompute.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Grasshopper.GUI;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using GH_Instances = Grasshopper.Instances;

namespace Comma.GH.ColorGroups.ColorGroups
{
    public partial class InternalizeSelectedInputs
    {
        public void Run()
        {
            var doc = GH_Instances.ActiveCanvas?.Document;
            if (doc == null) return;

            var selectedObjects = doc.SelectedObjects();
            if (!selectedObjects.Any()) return;

            var paramsToProcess = new HashSet<IGH_Param>();
            var processedObjects = new HashSet<IGH_DocumentObject>();
            
            // Expand groups and find all directly selected objects
            foreach (var obj in selectedObjects)
            {
                // A selected group is swapped for its members, those of nested groups included, so
                // the group object itself is never processed.
                if (obj is GH_Group group)
                {
                    foreach (var containedObj in group.ObjectsRecursive())
                    {
                        processedObjects.Add(containedObj);
                    }
                }
                else
                {
                    processedObjects.Add(obj);
                }
            }

            // From the processed objects, find all relevant input parameters
            foreach (var obj in processedObjects)
            {
                // Case 1: The selected object is a whole component
                if (obj is IGH_Component component)
                {
                    // Only inputs are taken, so a component's outputs are never internalised.
                    paramsToProcess.UnionWith(component.Params.Input);
                }
                // Case 2: The selected object is an individual parameter
                else if (obj is IGH_Param param)
                {
                    paramsToProcess.Add(param);
                }
            }
            
            if (!paramsToProcess.Any()) return;
            
            bool anyInternalized = false;
            foreach (var param in paramsToProcess)
            {
                if (InternaliseParam(param))
                {
                    anyInternalized = true;
                }
            }

            if (anyInternalized)
            {
                // Each param was expired without a recompute, so this one solution recomputes them
                // all; false asks it not to expire every object first.
                doc.NewSolution(false);
                GH_Instances.ActiveCanvas?.Refresh();
            }
        }

        private bool InternaliseParam(IGH_Param param)
        {
            // An unwired param is left alone. So is a wired one with no data, which keeps its
            // wires.
            if (param.SourceCount == 0) return false;

            var volatileData = param.VolatileData;
            if (volatileData == null || volatileData.DataCount == 0) return false;
            
            // PersistentData is looked up by name at runtime because IGH_Param does not declare
            // it. A param type without that public property is skipped and keeps its wires.
            var persistentDataProp = param.GetType().GetProperty("PersistentData");
            if (persistentDataProp == null) return false;

            var persistentData = persistentDataProp.GetValue(param);
            if (persistentData == null) return false;

            var persistentDataType = persistentData.GetType();
            var clearMethod = persistentDataType.GetMethod("Clear");
            if (clearMethod == null) return false;

            // Find the specific EnsurePath(GH_Path) overload
            var ensurePathMethod = persistentDataType.GetMethods().FirstOrDefault(m =>
                m.Name == "EnsurePath" && 
                m.GetParameters().Length == 1 && 
                m.GetParameters()[0].ParameterType == typeof(GH_Path));

            if (ensurePathMethod == null) return false;
            
            // The undo event is recorded before Clear and RemoveAllSources, so the undo snapshot
            // holds the param as it was.
            param.RecordUndoEvent("Internalise Data");
            clearMethod.Invoke(persistentData, null);

            foreach (var branchPath in volatileData.Paths)
            {
                var sourceList = volatileData.get_Branch(branchPath);
                if (sourceList == null) continue;

                // Explicitly create the parameters for the call and find the IList result
                var targetList = ensurePathMethod.Invoke(persistentData, new object[] { branchPath }) as IList;

                // Each item is added through IGH_Goo.Duplicate(). An item that is null or is not
                // IGH_Goo is added as a null entry, so the branch keeps its item count and
                // positions.
                if (targetList != null)
                {
                    foreach (var item in sourceList)
                    {
                        var goo = item as IGH_Goo;
                        targetList.Add(goo?.Duplicate());
                    }
                }
            }

            // Wires are removed only after the copy. ExpireSolution(false) marks the param stale
            // without recomputing and leaves that to the single NewSolution in Run.
            param.RemoveAllSources();
            param.ExpireSolution(false);
            return true;
        }
    }
}

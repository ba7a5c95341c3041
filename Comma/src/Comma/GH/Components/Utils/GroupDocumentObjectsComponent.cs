/*
 * Creates a Rhino group from referenced geometry when the Create input is true, then adds the
 * objects to it. Inputs are filtered down to the IDs of referenced objects that still exist in the
 * active document. Group creation and membership both use reflection over the document's group and
 * object tables, trying several method shapes in turn. Binding errors and per-object errors are
 * swallowed, so the component reports only through its outputs and runtime messages. Succeeded is
 * true once any object joins the group, and only then is the viewport redrawn.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Comma.GH.Components.Utils
{
    /// <summary>
    /// Groups referenced Rhino objects into a named group in the active document.
    /// </summary>
    public class GroupDocumentObjectsComponent : GH_Component
    {
        public GroupDocumentObjectsComponent()
          : base("Group Document Objects", "GrpObj",
                "Group specified document objects together",
                "Comma", "Util")
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("Objects", "O", "Referenced Rhino objects to group", GH_ParamAccess.list);
            pManager.AddTextParameter("Group Name", "N", "Name for the new group (optional)", GH_ParamAccess.item, "");
            pManager.AddBooleanParameter("Create", "C", "Set TRUE to create the group", GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("Group Index", "I", "Index of created group in the document (or -1 on failure)", GH_ParamAccess.item);
            pManager.AddTextParameter("Group Name", "N", "Name of the created group", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Succeeded", "S", "True if group was created and objects added", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var geomInputs = new List<IGH_GeometricGoo>();
            var groupName = string.Empty;
            var doCreate = false;

            // With no objects supplied, the component returns before writing any output.
            if (!DA.GetDataList(0, geomInputs)) return;
            DA.GetData(1, ref groupName);
            DA.GetData(2, ref doCreate);

            // defaults
            DA.SetData(0, -1);
            DA.SetData(1, groupName ?? string.Empty);
            DA.SetData(2, false);

            // The outputs are written before this check, so a false Create still yields -1, the
            // name and false. The SetData calls at the end overwrite them.
            if (!doCreate) return; // no-op

            RhinoDoc? doc = RhinoDoc.ActiveDoc;
            if (doc == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No active Rhino document.");
                return;
            }

            // Only IDs that pass all three checks below are kept. Each rejected input adds its own
            // warning, so several bad inputs give repeated warnings, and null items are skipped
            // silently.
            var objectIds = new List<Guid>();
            foreach (var geo in geomInputs)
            {
                if (geo == null) continue;
                if (!geo.IsReferencedGeometry)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                        "One of the inputs is not a referenced Rhino object. Use a geometry parameter set to 'Referenced'.");
                    continue;
                }

                var id = geo.ReferenceID;
                if (id == Guid.Empty)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Could not resolve an object ID from one of the inputs.");
                    continue;
                }

                // The lookup only confirms that the object exists; the found object itself is not
                // used here.
                var ro = doc.Objects.FindId(id);
                if (ro == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "One of the objects was not found in the active document.");
                    continue;
                }

                objectIds.Add(id);
            }

            // If every input was filtered out, no group is created and the default outputs from
            // above remain.
            if (objectIds.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No valid referenced objects to group.");
                return;
            }

            // Create group in document using runtime binding to be broadest-compatible
            int groupIndex = -1;
            try
            {
                var groups = doc.Groups;
                // Thrown here so that it lands in the catch below and becomes the "Failed to
                // create group" error.
                if (groups == null) throw new Exception("Document groups table unavailable.");

                // Try Add(string) -> int
                var addMethod = groups.GetType().GetMethod("Add", new Type[] { typeof(string) }) ?? groups.GetType().GetMethod("AddGroup", new Type[] { typeof(string) });
                if (addMethod != null)
                {
                    // Blank or whitespace names are passed as an empty string. A non-int return
                    // leaves groupIndex at -1, which starts the scan below.
                    var res = addMethod.Invoke(groups, new object[] { string.IsNullOrWhiteSpace(groupName) ? string.Empty : groupName });
                    if (res is int idx) groupIndex = idx;
                }

                // If Add returned -1, try any other Add-like method taking a single string
                if (groupIndex < 0)
                {
                    // This scans every public method whose name contains "Add" in any case and
                    // calls the first one that takes a single string, passing the name unchanged.
                    // The loop stops at the first int result even when it is negative, so a
                    // returned -1 ends the search and leads to the error below.
                    var alt = groups.GetType().GetMethods().Where(m => m.Name.IndexOf("Add", StringComparison.OrdinalIgnoreCase) >= 0);
                    foreach (var m in alt)
                    {
                        var pars = m.GetParameters();
                        if (pars.Length == 1 && pars[0].ParameterType == typeof(string))
                        {
                            var r = m.Invoke(groups, new object[] { groupName });
                            if (r is int i) { groupIndex = i; break; }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Covers reflection invocation errors and the missing table; any exception here
                // aborts before objects are touched.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to create group: " + ex.Message);
                return;
            }

            // If no candidate matched, or every candidate returned -1, groupIndex stays -1 and the
            // outputs keep their defaults.
            if (groupIndex < 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Could not create group in the document.");
                return;
            }

            // Add objects to group using runtime binding
            bool requiredRedraw = false;
            try
            {
                var groupsTable = doc.Groups;

                // Try AddToGroup(int, Guid)
                var addToGroupMethod = groupsTable.GetType().GetMethod("AddToGroup", new Type[] { typeof(int), typeof(Guid) })
                                       ?? groupsTable.GetType().GetMethod("AddToGroup", new Type[] { typeof(Guid), typeof(int) });
                if (addToGroupMethod != null)
                {
                    foreach (var id in objectIds)
                    {
                        try
                        {
                            object added;
                            // The first parameter type of whichever overload was found decides the
                            // argument order, so both the (int, Guid) and (Guid, int) shapes are
                            // called correctly.
                            if (addToGroupMethod.GetParameters()[0].ParameterType == typeof(int))
                                added = addToGroupMethod.Invoke(groupsTable, new object[] { groupIndex, id });
                            else
                                added = addToGroupMethod.Invoke(groupsTable, new object[] { id, groupIndex });
                            // Set after any single call that Rhino accepted, so Succeeded is true even
                            // when some objects failed to join.
                            if (added is true) requiredRedraw = true;
                        }
                        catch { /* ignore per-object errors */ }
                    }
                }
                else
                {
                    // Try ObjectTable.GroupObjects with signature (int, IEnumerable<Guid>)
                    var objs = doc.Objects;
                    // Used only when no AddToGroup overload exists. It looks for an
                    // IEnumerable<Guid> or a Guid[] second parameter, and the array passed below
                    // fits either.
                    var groupObjectsMethod = objs.GetType().GetMethod("GroupObjects", new Type[] { typeof(int), typeof(System.Collections.Generic.IEnumerable<Guid>) })
                                             ?? objs.GetType().GetMethod("GroupObjects", new Type[] { typeof(int), typeof(Guid[]) });
                    if (groupObjectsMethod != null)
                    {
                        try
                        {
                            groupObjectsMethod.Invoke(objs, new object[] { groupIndex, objectIds.ToArray() });
                            // Unlike the per-object path, success here counts as soon as the call
                            // returns without throwing.
                            requiredRedraw = true;
                        }
                        catch { /* ignore */ }
                    }
                    else
                    {
                        // Fallback: set attributes on each object
                        foreach (var id in objectIds)
                        {
                            try
                            {
                                // Last fallback: each object's attributes receive the group index
                                // and are committed back to the document. An object counts only if
                                // the attribute method exists and no exception occurs.
                                var ro = doc.Objects.FindId(id);
                                if (ro != null)
                                {
                                    var attr = ro.Attributes;
                                    var addToGroupOnAttr = attr.GetType().GetMethod("AddToGroup", new Type[] { typeof(int) });
                                    if (addToGroupOnAttr != null)
                                    {
                                        addToGroupOnAttr.Invoke(attr, new object[] { groupIndex });
                                        ro.CommitChanges();
                                        requiredRedraw = true;
                                    }
                                }
                            }
                            catch { /* ignore */ }
                        }
                    }
                }
            }
            catch { /* ignore binding failures */ }

            // Refresh UI / redraw since groups may not be immediately visible otherwise
            if (requiredRedraw)
            {
                // Redraw errors are ignored so they cannot stop the outputs below from being
                // written.
                try { doc.Views.Redraw(); } catch { }
            }

            // A valid index is reported even when no object joined; in that case Succeeded stays
            // false.
            DA.SetData(0, groupIndex);
            DA.SetData(1, groupName ?? string.Empty);
            DA.SetData(2, requiredRedraw);
        }

        protected override System.Drawing.Bitmap Icon => Comma.GH.Components.Properties.Resources.Comma_Util_GroupDocumentObject;
        public override Guid ComponentGuid => new Guid("9D1E2F3A-4B5C-6D7E-8F90-123456789ABC");

        public override GH_Exposure Exposure => GH_Exposure.tertiary;
    }
}

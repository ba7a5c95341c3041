/*
 * Selects referenced Rhino objects in the active document when the Select input is true. Each
 * input must be referenced geometry, have a non-empty ID and still exist in the document, and each
 * failure adds a warning. The remaining IDs are selected one by one, followed by a single redraw.
 * There are no outputs, so the effect is visible only in Rhino.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using System;
using System.Collections.Generic;

namespace Comma.GH.Components.Utils
{
    public class SelectInDocumentComponent : GH_Component
    {
        public SelectInDocumentComponent()
          : base("Select In Document", "SelDoc",
                "Select object in Rhino document",
                "Comma", "Util")
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("Geometry Object", "G", "Referenced geometry objects to select", GH_ParamAccess.list);
            pManager.AddBooleanParameter("Select", "S", "Set TRUE to select object(s)", GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // No outputs 
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var geomInputs = new List<IGH_GeometricGoo>();
            var doSelect = false;

            if (!DA.GetDataList(0, geomInputs)) return;
            // Both inputs must resolve; a missing Select value ends the solve just like a missing
            // geometry list.
            if (!DA.GetData(1, ref doSelect)) return;

            if (!doSelect) return; // no action

            RhinoDoc? doc = RhinoDoc.ActiveDoc;
            if (doc == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No active Rhino document.");
                return;
            }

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
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Could not resolve a Rhino object ID from one of the inputs.");
                    continue;
                }

                var ro = doc.Objects.FindId(id);
                if (ro == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "One of the objects was not found in the active document (deleted or in another file?).");
                    continue;
                }

                // Objects for which IsSelected(false) reports a nonzero state are skipped, so they
                // are not selected a second time.
                if (ro.IsSelected(false) == 0)
                    objectIds.Add(id);
            }

            if (objectIds.Count == 0)
            {
                // When nothing is left to select, the redraw is skipped as well.
                return;
            }

            foreach (var id in objectIds)
            {
                doc.Objects.Select(id, true);
            }
            doc.Views.Redraw();
        }

        protected override System.Drawing.Bitmap Icon => Comma.GH.Components.Properties.Resources.Comma_Util_SelectInDocument;

        public override Guid ComponentGuid => new Guid("1C852A73-9B8C-4913-9B67-CBEE53FA2A74");

        public override GH_Exposure Exposure => GH_Exposure.secondary;
    }
}

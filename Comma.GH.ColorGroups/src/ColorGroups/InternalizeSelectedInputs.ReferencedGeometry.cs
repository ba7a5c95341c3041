using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Rhino;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Comma.GH.ColorGroups.ColorGroups
{
    /// <summary>
    /// Turns referenced document geometry in the selected inputs into stored copies held by the
    /// parameters themselves.
    /// </summary>
    public partial class InternalizeSelectedInputs
    {
        private bool InternaliseParam(IGH_Param param, RhinoDoc rhinoDoc)
        {
            // Looked up by reflection because persistent data is not on the common parameter
            // interface; parameters without it are skipped.
            var pd = param.GetType().GetProperty("PersistentData");
            if (pd == null) return false;

            IGH_Structure structure = pd.GetValue(param) as IGH_Structure;
            if (structure == null || structure.DataCount == 0) return false;

            // Collect all referenced geometry goo found in the structure
            var referencedGoo = structure.AllData(false)
                .OfType<IGH_GeometricGoo>()
                .Where(g => g.IsReferencedGeometry)
                .ToList();

            if (referencedGoo.Count == 0) return false;

            // The undo record is taken before the goo is changed so undo restores the references.
            param.RecordUndoEvent("Internalise Data");

            foreach (var goo in referencedGoo)
            {
                // The geometry is loaded before the ID is cleared; clearing first would leave
                // nothing to load from, so a reference whose object is gone is kept.
                if (goo.LoadGeometry(rhinoDoc))
                    goo.ReferenceID = System.Guid.Empty;
            }

            // Do NOT call ClearData or SetDataTree — the structure already contains
            // the correct goo objects, the loaded ones now internalised with ReferenceID = Guid.Empty.
            param.ExpireSolution(false);

            return true;
        }
    }
}

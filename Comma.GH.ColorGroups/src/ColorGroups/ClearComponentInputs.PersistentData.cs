/*
 * Clears the values a user has entered on one input parameter and reports whether anything
 * changed. It first looks by reflection for a non-empty persistent-data store with a Clear method;
 * if it finds one, it records an undo step, clears the store and expires the solution and preview.
 * If not, it falls back to specific special objects whose values are stored elsewhere.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Comma.GH.ColorGroups.ColorGroups
{
    public partial class ClearComponentInputs
    {
        private bool ClearPersistentDataForParam(IGH_Param param)
        {
            // Generic persistent data, found by reflection
            var paramType = param.GetType();
            // Reflection lets one path serve any param type that exposes these properties. A type
            // without them gets a null property and drops to the switch below.
            var pdCountProp = paramType.GetProperty("PersistentDataCount");
            if (pdCountProp != null && (int)pdCountProp.GetValue(param) > 0)
            {
                // If PersistentData or its Clear method is missing, the code falls through to the
                // switch instead of returning false.
                var pdProp = paramType.GetProperty("PersistentData");
                var persistentData = pdProp?.GetValue(param);
                var clearMethod = persistentData?.GetType().GetMethod("Clear");
                if (clearMethod != null)
                {
                    // The undo event is recorded before Clear so that undo can restore the old
                    // values.
                    param.RecordUndoEvent("Clear Values");
                    clearMethod.Invoke(persistentData, null);
                    param.ExpireSolution(true);
                    param.ExpirePreview(true);
                    return true;
                }
            }

            // Special params that keep their values elsewhere
            switch (param)
            {
                // Each case guard holds only when the object still has a value to clear, so an
                // already-reset object reaches the final false.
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

                // Runs only while some item is selected; SelectItem is then called with -1.
                case GH_ValueList valueList when valueList.FirstSelectedItem != null:
                    valueList.SelectItem(-1);
                    valueList.ExpireSolution(true);
                    return true;
            }
            // False means nothing was cleared, either because the param holds no data or because
            // its type is not handled.
            return false;
        }
    }
}

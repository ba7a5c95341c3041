/*
 * Builds the Comma drop-down menu for Grasshopper. The static Build method fills a supplied parent
 * menu item with sub-menus and commands that call the color-group, param, wire, scribble, input
 * and auto-reference managers. Most command items live in static fields and are created only on
 * the first Build, so later calls re-add the same instances to freshly made sub-menu containers.
 * Reset commands inspect the active document's selection to pick a selected-only or whole-document
 * path. After the first Build, a one-time event subscription hands the stored items to
 * Grasshopper's keyboard shortcut list through AggregateMenuItems.
 */
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Comma.GH.ColorGroups.ColorGroups
{
/// <summary>
/// Holds only static state and members, so every Build call shares the same cached items and the
/// same registration flag.
/// </summary>
public class CommaColorGroupsMenuBuilder
{
    // Stored so AggregateMenuItems can include the items in the shortcut list.
    private static ToolStripMenuItem? _runColorOnceItem;
    /// <summary>
    /// Like the field above, each of these stays null until Build first runs and is then reused for
    /// the life of the process.
    /// </summary>
    private static ToolStripMenuItem? _resetColorGroupItem;
    private static ToolStripMenuItem? _fixParamsOnceItem;
    private static ToolStripMenuItem? _resetParamsItem;
    private static ToolStripMenuItem? _fixWiresOnceItem;
    private static ToolStripMenuItem? _resetWiresItem;
    private static ToolStripMenuItem? _labelGroupsItem;
    private static ToolStripMenuItem? _scribbleSizeUpItem;
    private static ToolStripMenuItem? _scribbleSizeDownItem;
    private static ToolStripMenuItem? _clearInputsItem;
    private static ToolStripMenuItem? _internaliseInputsItem;
    private static ToolStripMenuItem? _autoReferenceItem;
    private static ToolStripMenuItem? _fixWiresFaintItem;
    private static ToolStripMenuItem? _fixWiresHiddenItem;
    /// <summary>
    /// Guards the event subscription in Build. Without it, each extra Build would add another
    /// handler, and AggregateMenuItems would append every item once per handler.
    /// </summary>
    private static bool _shortcutsRegistered = false;
    /// <summary>
    /// Appends sub-menus and items to commaMenu in a fixed order: the Color Group, Fix Params, Fix
    /// Wire, Settings and Scribble entries, a separator, then the three direct commands. The
    /// sub-menu roots, the Settings item and the separators are new on every call. The cached
    /// command items are shared, so their Click handlers are attached exactly once.
    /// </summary>
    public static void Build(ToolStripMenuItem commaMenu)
    {
        // Touch Enabled so each manager is initialised
        _ = ColorGroupsManager.Enabled;
        // Same discard-read as above, so the param and wire managers are set up before any of
        // their commands can be clicked.
        _ = FixParamsManager.Enabled;
        _ = FixWiresManager.Enabled;

        // -------------------------------------------------------------
        // Color Group sub-menu (group color by name prefix)
        // -------------------------------------------------------------
        var colorGroupRoot = new ToolStripMenuItem("Color Group")
        {
            Image = Properties.Resources.Comma_ColorGroup
        };

        // The null check means the item and its Click lambda are made once. Re-running Build does
        // not stack handlers that would recolor several times per click.
        if (_runColorOnceItem == null)
        {
            _runColorOnceItem = new ToolStripMenuItem("Run One");
            _runColorOnceItem.ToolTipText = "Re-color all groups in the active document";
            _runColorOnceItem.Click += (s, e) => ColorGroupsManager.RunOnce();
        }
        colorGroupRoot.DropDownItems.Add(_runColorOnceItem);

        if (_resetColorGroupItem == null)
        {
            _resetColorGroupItem = new ToolStripMenuItem("Reset Default");
            _resetColorGroupItem.ToolTipText = "Reset selected groups (or all) to the default group color";
            _resetColorGroupItem.Click += (s, e) =>
            {
                // Uses the null-conditional because no canvas may be active. A null canvas, or a
                // document with nothing selected, falls to ResetAll. With two objects of any kind
                // selected, even if neither is a group, the ResetSelected path runs.
                var doc = Grasshopper.Instances.ActiveCanvas?.Document;
                if (doc != null && doc.SelectedObjects().Any())
                    ColorGroupsManager.ResetSelected();
                else
                    ColorGroupsManager.ResetAll();
            };
        }
        colorGroupRoot.DropDownItems.Add(_resetColorGroupItem);

        commaMenu.DropDownItems.Add(colorGroupRoot);

        // -------------------------------------------------------------
        // Fix Params sub-menu (force name display on all params)
        // -------------------------------------------------------------
        var fixParamsRoot = new ToolStripMenuItem("Fix Params")
        {
            Image = Properties.Resources.Comma_FixParam
        };

        // Same once-only creation as the color items; FixAll gets no selection check and always
        // covers the whole active document.
        if (_fixParamsOnceItem == null)
        {
            _fixParamsOnceItem = new ToolStripMenuItem("Run Once");
            _fixParamsOnceItem.ToolTipText = "Force name display mode on all params in the active document";
            _fixParamsOnceItem.Click += (s, e) => FixParamsManager.FixAll();
        }
        fixParamsRoot.DropDownItems.Add(_fixParamsOnceItem);

        if (_resetParamsItem == null)
        {
            _resetParamsItem = new ToolStripMenuItem("Reset Default");
            _resetParamsItem.ToolTipText = "Reset selected params (or all) to default icon display mode";
            _resetParamsItem.Click += (s, e) =>
            {
                // Same selection test as the color reset: null document or empty selection resets
                // all params, otherwise only the selected ones.
                var doc = Grasshopper.Instances.ActiveCanvas?.Document;
                if (doc != null && doc.SelectedObjects().Any())
                    FixParamsManager.ResetSelected();
                else
                    FixParamsManager.ResetAll();
            };
        }
        fixParamsRoot.DropDownItems.Add(_resetParamsItem);

        commaMenu.DropDownItems.Add(fixParamsRoot);

        // -------------------------------------------------------------
        // Fix Wire sub-menu (faint cross-group wires)
        // -------------------------------------------------------------
        var fixWireRoot = new ToolStripMenuItem("Fix Wire")
        {
            Image = Properties.Resources.Comma_FixWire
        };

        if (_fixWiresOnceItem == null)
        {
            _fixWiresOnceItem = new ToolStripMenuItem("Run One");
            _fixWiresOnceItem.ToolTipText = "Faint cross-group wires in the active document";
            _fixWiresOnceItem.Click += (s, e) => FixWiresManager.RunOnce();
        }
        fixWireRoot.DropDownItems.Add(_fixWiresOnceItem);

        if (_resetWiresItem == null)
        {
            _resetWiresItem = new ToolStripMenuItem("Reset Default");
            _resetWiresItem.ToolTipText = "Reset selected wires (or all) to default display mode";
            _resetWiresItem.Click += (s, e) =>
            {
                // Same selection rule for wires: no document or no selection falls back to
                // ResetAll.
                var doc = Grasshopper.Instances.ActiveCanvas?.Document;
                if (doc != null && doc.SelectedObjects().Any())
                    FixWiresManager.ResetSelected();
                else
                    FixWiresManager.ResetAll();
            };
        }
        fixWireRoot.DropDownItems.Add(_resetWiresItem);

        // Separator then per-wire display controls
        fixWireRoot.DropDownItems.Add(new ToolStripSeparator());

        if (_fixWiresFaintItem == null)
        {
            _fixWiresFaintItem = new ToolStripMenuItem("Set Faint");
            _fixWiresFaintItem.ToolTipText = "Set selected wires to faint display mode";
            // Unlike the reset items, these pass the chosen GH_ParamWireDisplay value and have no
            // fallback to the whole document.
            _fixWiresFaintItem.Click += (s, e) => FixWiresManager.SetDisplaySelected(GH_ParamWireDisplay.faint);
        }
        fixWireRoot.DropDownItems.Add(_fixWiresFaintItem);

        if (_fixWiresHiddenItem == null)
        {
            _fixWiresHiddenItem = new ToolStripMenuItem("Set Hidden");
            _fixWiresHiddenItem.ToolTipText = "Set selected wires to hidden display mode";
            _fixWiresHiddenItem.Click += (s, e) => FixWiresManager.SetDisplaySelected(GH_ParamWireDisplay.hidden);
        }
        fixWireRoot.DropDownItems.Add(_fixWiresHiddenItem);

        commaMenu.DropDownItems.Add(fixWireRoot);

        // -------------------------------------------------------------
        // Settings dialog
        // -------------------------------------------------------------
        var settingsItem = new ToolStripMenuItem("Settings...")
        {
            Image = Properties.Resources.Comma_Settings
        };
        // A new dialog instance is created per click and shown modally over Rhino's Eto main
        // window, so the handler blocks until the dialog closes.
        settingsItem.Click += (s, e) =>
        {
            var dialog = new ColorGroupDialog();
            dialog.ShowModal(Rhino.UI.RhinoEtoApp.MainWindow);
        };
        commaMenu.DropDownItems.Add(settingsItem);

        // -------------------------------------------------------------
        // Scribble sub-menu (label groups, size +/-)
        // -------------------------------------------------------------
        var scribbleRoot = new ToolStripMenuItem("Scribble")
        {
            Image = Properties.Resources.scribble
        };

        if (_labelGroupsItem == null)
        {
            _labelGroupsItem = new ToolStripMenuItem("Label Groups");
            _labelGroupsItem.ToolTipText = "Create a scribble from the name of each selected group, placed at its top-left corner";
            // Acts only on the current selection; there is no whole-document path here.
            _labelGroupsItem.Click += (s, e) => ScribbleManager.LabelSelectedGroups();
        }
        scribbleRoot.DropDownItems.Add(_labelGroupsItem);
        scribbleRoot.DropDownItems.Add(new ToolStripSeparator());

        if (_scribbleSizeUpItem == null)
        {
            _scribbleSizeUpItem = new ToolStripMenuItem("Size +");
            _scribbleSizeUpItem.ToolTipText = "Increase the font size of the selected scribbles";
            // Size + and Size - differ only in which ScribbleManager method they call.
            _scribbleSizeUpItem.Click += (s, e) => ScribbleManager.IncreaseSelectedSize();
        }
        scribbleRoot.DropDownItems.Add(_scribbleSizeUpItem);

        if (_scribbleSizeDownItem == null)
        {
            _scribbleSizeDownItem = new ToolStripMenuItem("Size -");
            _scribbleSizeDownItem.ToolTipText = "Decrease the font size of the selected scribbles";
            _scribbleSizeDownItem.Click += (s, e) => ScribbleManager.DecreaseSelectedSize();
        }
        scribbleRoot.DropDownItems.Add(_scribbleSizeDownItem);

        commaMenu.DropDownItems.Add(scribbleRoot);

        // Splits the sub-menus above from the three direct commands below. It is new on each
        // Build.
        commaMenu.DropDownItems.Add(new ToolStripSeparator());

        // -------------------------------------------------------------
        // Clear Selected Inputs
        // -------------------------------------------------------------
        if (_clearInputsItem == null)
        {
            _clearInputsItem = new ToolStripMenuItem("Clear Selected Inputs");
            _clearInputsItem.ToolTipText = "Clear persistent data and disconnect wires on selected component inputs";
            _clearInputsItem.Image = Properties.Resources.clearSelectedInput;
            // A fresh ClearComponentInputs is made per click. Both named flags are true, so one
            // click both disconnects wires and clears persistent data.
            _clearInputsItem.Click += (s, e) =>
            {
                var action = new ClearComponentInputs();
                action.ClearSelectedInputs(
                    disconnectWires : true,
                    clearPersistentData : true);
            };
        }
        commaMenu.DropDownItems.Add(_clearInputsItem);

        // -------------------------------------------------------------
        // Internalise Selected Inputs
        // -------------------------------------------------------------
        if (_internaliseInputsItem == null)
        {
            _internaliseInputsItem = new ToolStripMenuItem("Internalise Selected Inputs");
            _internaliseInputsItem.ToolTipText = "Copy wired input data into persistent storage and disconnect wires";
            _internaliseInputsItem.Image = Properties.Resources.internaliseSelectedInputs;
            // A fresh InternalizeSelectedInputs instance is made per click, so no state carries
            // over between runs.
            _internaliseInputsItem.Click += (s, e) =>
            {
                var action = new InternalizeSelectedInputs();
                action.Run();
            };
        }
        commaMenu.DropDownItems.Add(_internaliseInputsItem);

        // -------------------------------------------------------------
        // Auto Reference
        // -------------------------------------------------------------
        if (_autoReferenceItem == null)
        {
            _autoReferenceItem = new ToolStripMenuItem("Auto Reference");
            _autoReferenceItem.ToolTipText = "Create Param > Geometry components for each selected Rhino object type, placed at the top-left of the canvas";
            _autoReferenceItem.Image = Properties.Resources.autoReference;
            // Unlike the other direct commands, this calls a static manager method rather than
            // constructing an action object.
            _autoReferenceItem.Click += (s, e) => AutoReferenceManager.Run();
        }
        commaMenu.DropDownItems.Add(_autoReferenceItem);

        // -------------------------------------------------------------
        // Register with Grasshopper's keyboard shortcut aggregator once.
        // Build may run more than once, but we only need to
        // subscribe once — the items are singletons.
        // -------------------------------------------------------------
        if (!_shortcutsRegistered)
        {
            // Subscribes the static handler to a static Grasshopper event. The subscription is
            // never removed here, so the cached items stay referenced by the event for the life of
            // the process.
            GH_DocumentEditor.AggregateShortcutMenuItems += AggregateMenuItems;
            _shortcutsRegistered = true;
        }
    }

    /// <summary>
    /// Called by Grasshopper when it gathers shortcut-capable menu items. Each stored item is
    /// appended after a null check, in this order rather than menu order: the two per-wire display
    /// items come last, after Auto Reference.
    /// </summary>
    private static void AggregateMenuItems(object? sender, GH_MenuShortcutEventArgs e)
    {
        // The null checks mean an item never created is skipped instead of being passed to
        // AppendItem.
        if (_runColorOnceItem      is not null) e.AppendItem(_runColorOnceItem);
        if (_resetColorGroupItem   is not null) e.AppendItem(_resetColorGroupItem);
        if (_fixParamsOnceItem     is not null) e.AppendItem(_fixParamsOnceItem);
        if (_resetParamsItem       is not null) e.AppendItem(_resetParamsItem);
        if (_fixWiresOnceItem      is not null) e.AppendItem(_fixWiresOnceItem);
        if (_resetWiresItem        is not null) e.AppendItem(_resetWiresItem);
        if (_labelGroupsItem       is not null) e.AppendItem(_labelGroupsItem);
        if (_scribbleSizeUpItem    is not null) e.AppendItem(_scribbleSizeUpItem);
        if (_scribbleSizeDownItem  is not null) e.AppendItem(_scribbleSizeDownItem);
        if (_clearInputsItem       is not null) e.AppendItem(_clearInputsItem);
        if (_internaliseInputsItem is not null) e.AppendItem(_internaliseInputsItem);
        if (_autoReferenceItem is not null) e.AppendItem(_autoReferenceItem);
        if (_fixWiresFaintItem      is not null) e.AppendItem(_fixWiresFaintItem);
        if (_fixWiresHiddenItem     is not null) e.AppendItem(_fixWiresHiddenItem);

    }

}
}

using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Rhino;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Comma.GH.ColorGroups.ColorGroups
{
/// <summary>
///   Listens to Grasshopper group / object events and applies colors based on
///   a prefix of the group’s NickName, optionally stripping it, e.g.
///   “col_Base_Params” → prefix  “col_”, final name “Base_Params”.
/// </summary>
public static partial class ColorGroupsManager
{
    // -----------------------------------------------------------------------
    //  Settings persistence keys
    // -----------------------------------------------------------------------
    private const string SettingsKeyEnabled   = "Comma.ColorGroups.ColorGroups.Enabled";
    private const string SettingsKeyRename    = "Comma.ColorGroups.ColorGroups.Rename";
    private const string SettingsKeyDebug     = "Comma.ColorGroups.ColorGroups.Debug";

    /// <summary>Raised when <see cref="Enabled"/> changes, so the menu builder can
    /// update its checkmarks without polling.</summary>
    public static event Action? EnabledChanged;

    // Backing fields
    private static bool _enabled;
    private static bool _rename;
    private static bool _debug;

    // -----------------------------------------------------------------------
    //  Public flags (persisted in Grasshopper settings)
    // -----------------------------------------------------------------------
    /// <summary>Master on/off switch. Also persisted.</summary>
    public static bool Enabled
    {
        // Settings keys are read once in the static constructor; these setters write back only on
        // an actual change, so repeated assignments cost nothing.
        get => _enabled;
        set
        {
            // Equal values return early, so handlers are never attached twice and EnabledChanged
            // never fires without a real change.
            if (_enabled == value) return;
            _enabled = value;
            Instances.Settings.SetValue(SettingsKeyEnabled, _enabled);

            // Turning on binds to whichever document is active now; a document opened later is
            // picked up through DocumentChanged.
            if (_enabled) AttachHandlers();
            else          DetachHandlers();

            // Raised after handlers are attached or detached, so listeners see the new state
            // already in effect.
            EnabledChanged?.Invoke();
        }
    }

    /// <summary>Rename groups by stripping the prefix after recoloring.</summary>
    public static bool RenameGroups
    {
        get => _rename;
        set
        {
            if (_rename == value) return;
            // Affects only later recolours; names already stripped are not restored when this is
            // switched off.
            _rename = value;
            Instances.Settings.SetValue(SettingsKeyRename, _rename);
        }
    }

    /// <summary>Run a single pass immediately.</summary>
    public static void RunOnce() => RecolorAllGroups();

    /*───────────────────────────────────────────────────────────────
      Active document
    ───────────────────────────────────────────────────────────────*/
    private static GH_Document? ActiveDoc => Instances.ActiveCanvas?.Document;

    /*───────────────────────────────────────────────────────────────
      Constructor
    ───────────────────────────────────────────────────────────────*/
    static ColorGroupsManager()
    {
        // Load persisted settings before anything else
        _enabled = Instances.Settings.GetValue(SettingsKeyEnabled, true);
        // Defaults apply when no value is stored yet: enabled on, renaming and logging off.
        _rename  = Instances.Settings.GetValue(SettingsKeyRename,  false);
        _debug   = Instances.Settings.GetValue(SettingsKeyDebug,   false);

        // Canvas and panel colours are applied whether or not group colouring is enabled.
        GlobalColorOperations.ApplyCanvasAndPanelColors();

        // With no canvas yet, wiring waits for CanvasCreated, which then unsubscribes itself so it
        // runs only once.
        if (Instances.ActiveCanvas != null)
        {
            Instances.ActiveCanvas.DocumentChanged += ActiveCanvas_DocumentChanged;
            if (_enabled) AttachHandlers();
        }
        else
        {
            Instances.CanvasCreated += OnCanvasCreated;
        }
    }

    private static void ActiveCanvas_DocumentChanged(GH_Canvas sender, GH_CanvasDocumentChangedEventArgs e)
    {
        // While disabled, switching documents attaches nothing; enabling later attaches to the
        // document active then.
        if (!_enabled) return;
        AttachHandlers();
    }

    /// <summary>Stores the last-known NickName for each group so we can detect
    /// genuine changes and ignore incidental ObjectChanged events.</summary>
    private static readonly Dictionary<Guid, string> _lastKnownNames = new();

    /// <summary>Track which document has handlers attached so we can detach safely.</summary>
    private static GH_Document? _attachedDoc;

    /*───────────────────────────────────────────────────────────────
      Document event handlers
    ───────────────────────────────────────────────────────────────*/
    private static void OnObjectsDeleted(object? sender, GH_DocObjectEventArgs e)
    {
        var removed = e.Objects.OfType<GH_Group>().ToList();
        foreach (var grp in removed)
        {
            grp.ObjectChanged -= OnGroupChanged;
            // Dropping the entry keeps the cache limited to groups currently in the document.
            _lastKnownNames.Remove(grp.InstanceGuid);
        }
        if (_debug)
            RhinoApp.WriteLine(removed.Count > 0
                ? "[ColorGroup] Groups removed – detached ObjectChanged."
                : "[ColorGroup] Objects removed – no groups.");
    }
}
}

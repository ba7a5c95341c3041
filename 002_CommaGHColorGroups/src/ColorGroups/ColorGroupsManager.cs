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
public static class ColorGroupsManager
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

    /// <summary>Verbose logging to Rhino command line.</summary>
    public static bool Debug
    {
        get => _debug;
        set
        {
            if (_debug == value) return;
            _debug = value;
            Instances.Settings.SetValue(SettingsKeyDebug, _debug);
        }
    }

    /// <summary>Run a single pass immediately.</summary>
    public static void RunOnce() => RecolorAllGroups();

    /// <summary>Reset all group colours in the active document to the default.</summary>
    public static void ResetAll()
    {
        var doc = ActiveDoc;
        if (doc is null) return;
        foreach (var grp in doc.Objects.OfType<GH_Group>())
            grp.Colour = GlobalColorOperations.CurrentDefaultGroupColor;
        Instances.ActiveCanvas?.Invalidate();
    }

    /// <summary>Reset only the currently selected group colours in the active document to the default.</summary>
    public static void ResetSelected()
    {
        var doc = ActiveDoc;
        if (doc is null) return;
        // Only groups are reset; other selected objects are ignored.
        foreach (var grp in doc.SelectedObjects().OfType<GH_Group>())
            grp.Colour = GlobalColorOperations.CurrentDefaultGroupColor;
        Instances.ActiveCanvas?.Invalidate();
    }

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

    private static void OnCanvasCreated(GH_Canvas canvas)
    {
        // Only the first canvas created is hooked; later canvases are not.
        Instances.CanvasCreated -= OnCanvasCreated;
        canvas.DocumentChanged += ActiveCanvas_DocumentChanged;
        if (_enabled) AttachHandlers();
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

    /// <summary>Subscribe / unsub to active document events.</summary>
    public static void AttachHandlers()
    {
        var doc = ActiveDoc;
        if (doc is null) return;
        // Re-entry for the same document is a no-op, which keeps event subscriptions single.
        if (ReferenceEquals(doc, _attachedDoc)) return; // already attached to this doc
        // Detaching the previous document first clears its subscriptions and the shared name cache
        // before it is rebuilt for the new one.
        if (_attachedDoc is not null) DetachHandlers();  // detach old doc first

        doc.ObjectsAdded   += OnObjectsAdded;
        doc.ObjectsDeleted += OnObjectsDeleted;

        // Snapshot current group names and subscribe to ObjectChanged on each group
        _lastKnownNames.Clear();
        foreach (var g in doc.Objects.OfType<GH_Group>())
        {
            // The snapshot lets OnGroupChanged tell a real rename from other change events; groups
            // are not recoloured here.
            _lastKnownNames[g.InstanceGuid] = g.NickName ?? string.Empty;
            g.ObjectChanged += OnGroupChanged;
        }

        _attachedDoc = doc;
        if (_debug) RhinoApp.WriteLine("[ColorGroup] Handlers attached to: " + doc.DisplayName);
    }

    public static void DetachHandlers()
    {
        if (_attachedDoc is null) return;

        _attachedDoc.ObjectsAdded   -= OnObjectsAdded;
        _attachedDoc.ObjectsDeleted -= OnObjectsDeleted;

        // Only groups still in the document are unsubscribed; groups already deleted were handled
        // in OnObjectsDeleted.
        foreach (var g in _attachedDoc.Objects.OfType<GH_Group>())
            g.ObjectChanged -= OnGroupChanged;

        _lastKnownNames.Clear();
        if (_debug) RhinoApp.WriteLine("[ColorGroup] Handlers detached from: " + _attachedDoc.DisplayName);
        // Cleared last so the debug message can still name the document.
        _attachedDoc = null;
    }

    /*───────────────────────────────────────────────────────────────
      Document event handlers
    ───────────────────────────────────────────────────────────────*/
    private static void OnObjectsAdded(object? sender, GH_DocObjectEventArgs e)
    {
        var added = e.Objects.OfType<GH_Group>().ToList();
        foreach (var grp in added)
        {
            // The name is cached before colouring, so a rename done by ApplyGroupColor is seen as
            // new on the next change event and handled once more.
            _lastKnownNames[grp.InstanceGuid] = grp.NickName ?? string.Empty;
            // Ensure exactly one subscription (may already have one from a previous attach cycle)
            grp.ObjectChanged -= OnGroupChanged;
            // Removing first makes the add idempotent, since C# allows removing a handler that was
            // never added.
            grp.ObjectChanged += OnGroupChanged;
            ApplyGroupColor(grp);
        }
        if (_debug)
            RhinoApp.WriteLine(added.Count > 0
                ? "[ColorGroup] Groups added – colour applied, ObjectChanged attached."
                : "[ColorGroup] Objects added – no groups.");
    }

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

    private static void OnGroupChanged(object? sender, EventArgs e)
    {
        if (sender is not GH_Group grp) return;

        // Only recolour if the NickName actually changed; other ObjectChanged
        // events must not trigger a recolour.
        var currentName = grp.NickName ?? string.Empty;
        // An unknown group counts as changed, so it is coloured and then tracked.
        if (_lastKnownNames.TryGetValue(grp.InstanceGuid, out var prev) && prev == currentName)
            return;

        // The cache is updated before colouring; if ApplyGroupColor strips the prefix, the
        // resulting change event sees a new name and evaluates the stripped name.
        _lastKnownNames[grp.InstanceGuid] = currentName;
        ApplyGroupColor(grp);
    }

    /*───────────────────────────────────────────────────────────────
      Core colour logic (prefix matched, optionally stripped)
    ───────────────────────────────────────────────────────────────*/
    private static void ApplyGroupColor(GH_Group? grp)
    {
        if (grp is null) return;

        // Empty and whitespace names get the default colour instead of being matched.
        var rawName = grp.NickName ?? string.Empty;
        if (string.IsNullOrWhiteSpace(rawName))
        {
            grp.Colour = GlobalColorOperations.CurrentDefaultGroupColor;
            return;
        }

        // Split on "_"
        var parts = rawName.Split('_');
        // A name with no underscore gives one part; "col_" gives two parts with an empty
        // remainder.
        if (parts.Length < 2)                     // no prefix or no remainder
        {
            grp.Colour = GlobalColorOperations.CurrentDefaultGroupColor;
            return;
        }

        // Reconstruct prefix (trimmed)
        var prefix = parts[0].Trim() + "_";

        // Find matching key (case-insensitive)
        var match = GlobalColorOperations.CurrentPrefixColors
                       .FirstOrDefault(x => x.Key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));

        // FirstOrDefault on key/value pairs returns a default pair with a null key when nothing
        // matches, so an empty key means no match.
        if (!string.IsNullOrEmpty(match.Key))
        {
            if (_debug)
                RhinoApp.WriteLine($"[ColorGroup] Coloring '{grp.NickName}' → prefix '{prefix}'.");

            // Matching uses StartsWith on the stored key, so a key "col_x" also matches name
            // prefix "col_"; the first such entry in dictionary order wins.
            grp.Colour = match.Value;

            // Strip prefix from the visible name only if the user has opted in
            if (_rename)
                grp.NickName = string.Join("_", parts.Skip(1));
        }
        else
        {
            if (_debug)
            {
                var keys = string.Join(", ", GlobalColorOperations.CurrentPrefixColors.Keys);
                RhinoApp.WriteLine($"[ColorGroup] Prefix '{prefix}' not found in [{keys}]. Applying default group colour.");
            }
            grp.Colour = GlobalColorOperations.CurrentDefaultGroupColor;
        }
    }

    /*───────────────────────────────────────────────────────────────
      “Run once” helper
    ───────────────────────────────────────────────────────────────*/
    private static void RecolorAllGroups()
    {
        var doc = ActiveDoc;
        if (doc is null) return;

        foreach (var grp in doc.Objects.OfType<GH_Group>())
        {
            // The cache is refreshed for every group so later change events compare against
            // current names.
            _lastKnownNames[grp.InstanceGuid] = grp.NickName ?? string.Empty;
            ApplyGroupColor(grp);
        }
        Instances.ActiveCanvas?.Invalidate();
    }
}
}

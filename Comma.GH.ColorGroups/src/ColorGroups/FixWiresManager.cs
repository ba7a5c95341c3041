/*
 * Fades the input wires of grouped Grasshopper objects when every source they read from lies
 * outside all of the object's groups, and restores default wires otherwise. While enabled, the
 * manager hooks the active document's SolutionEnd, so after each solution FixAll rebuilds the
 * object-to-groups map and reapplies wire styles to the inputs of grouped objects. _autoState
 * remembers the style last set automatically for each parameter; if the current style differs, the
 * user is taken to have changed it and that parameter is left alone. The reset and
 * SetDisplaySelected commands hand parameters back to, or take them from, this automatic handling,
 * and Enabled and Debug persist in Grasshopper settings.
 */
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Rhino;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Comma.GH.ColorGroups.ColorGroups
{
    public static class FixWiresManager
    {
        /// <summary>
        /// Raised only when Enabled actually changes value, after the handler has been attached or
        /// detached.
        /// </summary>
        public static event System.Action EnabledChanged;

        /// <summary>
        /// Null when no canvas exists or the canvas shows no document; every public command returns
        /// early in that case.
        /// </summary>
        private static GH_Document ActiveDoc => Instances.ActiveCanvas?.Document;

        const string SettingsKeyEnabled = "Comma.ColorGroups.FixWires.Enabled";
        const string SettingsKeyDebug = "Comma.ColorGroups.FixWires.Debug";

        static bool _enabled;
        /// <summary>
        /// A new value is persisted, attaches or detaches the SolutionEnd handler, then raises
        /// EnabledChanged; assigning the current value does nothing, so no event fires.
        /// </summary>
        public static bool Enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                Instances.Settings.SetValue(SettingsKeyEnabled, _enabled);
                if (_enabled) AttachHandlers(); else DetachHandlers();
                EnabledChanged?.Invoke();
            }
        }

        static bool _debug;
        /// <summary>
        /// Only gates the RhinoApp command-line messages; it is persisted but has no other effect.
        /// </summary>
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

        /// <summary>
        /// Maps each non-group active object to every group that contains it, directly or through
        /// nested groups; SetDictionary replaces it wholesale, so it reflects the document as of
        /// the last rebuild.
        /// </summary>
        static Dictionary<IGH_ActiveObject, HashSet<GH_Group>> _groupsPerObject = new Dictionary<IGH_ActiveObject, HashSet<GH_Group>>();
        /// <summary>
        /// Style last written automatically or by a reset for each parameter; a parameter missing
        /// here is treated as auto-managed only while its style is default.
        /// </summary>
        static readonly Dictionary<IGH_Param, GH_ParamWireDisplay> _autoState = new Dictionary<IGH_Param, GH_ParamWireDisplay>();
        /// <summary>
        /// Document whose SolutionEnd currently carries OnSolutionEnd, so at most one document is
        /// hooked at a time.
        /// </summary>
        static GH_Document _attachedDoc;

        /// <summary>
        /// Reads persisted settings, falling back to enabled and no debug output; if no canvas
        /// exists yet, hooking waits for the first CanvasCreated.
        /// </summary>
        static FixWiresManager()
        {
            _enabled = Instances.Settings.GetValue(SettingsKeyEnabled, true);          // default ON
            _debug = Instances.Settings.GetValue(SettingsKeyDebug, false);            // default OFF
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

        static void OnCanvasCreated(GH_Canvas canvas)
        {
            // Unsubscribes at once so only the first created canvas gets the DocumentChanged hook.
            Instances.CanvasCreated -= OnCanvasCreated;
            canvas.DocumentChanged += ActiveCanvas_DocumentChanged;
            if (_enabled) AttachHandlers();
        }


        /// <summary>
        /// Moves the SolutionEnd hook to the newly shown document; AttachHandlers detaches the
        /// previous one first.
        /// </summary>
        static void ActiveCanvas_DocumentChanged(GH_Canvas sender, GH_CanvasDocumentChangedEventArgs e)
        {
            if (!_enabled) return;
            AttachHandlers();
        }

        public static void RunOnce() { FixAll(); }
        public static void FixAll()
        {
            var doc = ActiveDoc;
            if (doc == null) return;

            SetDictionary(doc);

            // Only objects in at least one group are processed; ungrouped objects keep whatever
            // wire style they have.
            foreach (var obj in _groupsPerObject.Keys.ToList())
            {
                if (!HasGroup(obj)) continue;
                FixInputs(obj);
            }

            Instances.ActiveCanvas?.Refresh();
        }

        /// <summary>
        /// Puts every free parameter and component input back to default and records default in
        /// _autoState, so the next automatic pass manages them again; the canvas refreshes only
        /// when some style actually changed.
        /// </summary>
        public static void ResetAll()
        {
            var doc = ActiveDoc;
            if (doc == null) return;

            int fixedCount = 0;
            foreach (var obj in doc.Objects.OfType<IGH_ActiveObject>())
            {
                if (ResetWireDisplay(obj)) fixedCount++;
            }

            if (_debug && fixedCount > 0)
                RhinoApp.WriteLine($"[FixWires] Reset wire display to 'default' for {fixedCount} objects.");

            if (fixedCount > 0) Instances.ActiveCanvas?.Refresh();
        }

        /// <summary>
        /// Same as ResetAll, limited to the selected objects.
        /// </summary>
        public static void ResetSelected()
        {
            var doc = ActiveDoc;
            if (doc == null) return;

            int fixedCount = 0;
            foreach (var obj in doc.SelectedObjects().OfType<IGH_ActiveObject>())
            {
                if (ResetWireDisplay(obj)) fixedCount++;
            }

            if (_debug && fixedCount > 0)
                RhinoApp.WriteLine($"[FixWires] Reset wire display to 'default' for {fixedCount} selected objects.");

            if (fixedCount > 0) Instances.ActiveCanvas?.Refresh();
        }

        /// <summary>
        /// Applies the chosen style to connected free parameters and connected component inputs
        /// among the selection, dropping them from _autoState; any style other than default then
        /// reads as a user override and automatic passes skip it, while choosing default lets the
        /// next pass take the parameter back.
        /// </summary>
        public static void SetDisplaySelected(GH_ParamWireDisplay display)
        {
            var doc = ActiveDoc;
            if (doc == null) return;

            int changedCount = 0;
            foreach (var obj in doc.SelectedObjects().OfType<IGH_ActiveObject>())
            {
                if (obj is IGH_Param par && par.SourceCount > 0)
                {
                    // Manual override takes over from the auto manager
                    par.WireDisplay = display;
                    _autoState.Remove(par);
                    changedCount++;
                }
                if (obj is IGH_Component comp)
                {
                    foreach (var input in comp.Params.Input)
                    {
                        if (input.SourceCount > 0)
                        {
                            input.WireDisplay = display;
                            _autoState.Remove(input);
                            changedCount++;
                        }
                    }
                }
            }

            if (changedCount > 0) Instances.ActiveCanvas?.Refresh();
        }

        /// <summary>
        /// Returns true only if a style changed, yet records default in _autoState for every
        /// visited parameter, even one already at default.
        /// </summary>
        static bool ResetWireDisplay(IGH_ActiveObject obj)
        {
            bool changed = false;
            if (obj is IGH_Param par)
            {
                if (par.WireDisplay != GH_ParamWireDisplay.@default)
                {
                    par.WireDisplay = GH_ParamWireDisplay.@default;
                    changed = true;
                }
                _autoState[par] = GH_ParamWireDisplay.@default;
            }
            if (obj is IGH_Component comp)
            {
                foreach (var input in comp.Params.Input)
                {
                    if (input.WireDisplay != GH_ParamWireDisplay.@default)
                    {
                        input.WireDisplay = GH_ParamWireDisplay.@default;
                        changed = true;
                    }
                    _autoState[input] = GH_ParamWireDisplay.@default;
                }
            }
            return changed;
        }

        /// <summary>
        /// Example: the pass set faint earlier, so _autoState holds faint; if the user switched it
        /// to default, current differs from prev, the entry is dropped and nothing is written. On a
        /// later pass with no entry, a default style counts as unmanaged and receives desired,
        /// while any other style stays untouched.
        /// </summary>
        static void ApplyAutoWireDisplay(IGH_Param par, GH_ParamWireDisplay desired)
        {
            bool userOverrode = false;
            if (_autoState.TryGetValue(par, out var prev))
                userOverrode = par.WireDisplay != prev;
            else
                userOverrode = par.WireDisplay != GH_ParamWireDisplay.@default;

            if (userOverrode)
            {
                _autoState.Remove(par);
                return;
            }

            // The recorded state is refreshed even when the style already matched.
            if (par.WireDisplay != desired) par.WireDisplay = desired;
            _autoState[par] = desired;
        }
        /// <summary>
        /// Does nothing for the already hooked document; for a different one it detaches from the
        /// old document first so only one SolutionEnd hook exists.
        /// </summary>
        static void AttachHandlers()
        {
            var doc = ActiveDoc;
            if (doc == null) return;

            if (doc == _attachedDoc) return;
            if (_attachedDoc != null) DetachHandlers();

            doc.SolutionEnd += OnSolutionEnd;
            _attachedDoc = doc;
            if (_debug) RhinoApp.WriteLine("[FixWires] Handlers attached to: " + doc.DisplayName);
        }

        static void DetachHandlers()
        {
            if (_attachedDoc == null) return;
            _attachedDoc.SolutionEnd -= OnSolutionEnd;
            if (_debug) RhinoApp.WriteLine("[FixWires] Handlers detached from: " + _attachedDoc.DisplayName);
            _attachedDoc = null;
        }

        /// <summary>
        /// Runs after each solution of the attached document, so styles follow wiring and grouping
        /// changes once a solution completes.
        /// </summary>
        static void OnSolutionEnd(object sender, GH_SolutionEventArgs e)
        {
            if (!_enabled) return;
            FixAll();
        }

        static void SetDictionary(GH_Document doc)
        {
            var objects = doc.Objects.ToList();

            // Groups are excluded as keys, so they are never styled and never count as a source
            // sharing a group.
            _groupsPerObject = objects
                .Where(o => !(o is GH_Group))
                .OfType<IGH_ActiveObject>()
                .ToDictionary(o => o, o => new HashSet<GH_Group>());

            var groups = objects.OfType<GH_Group>();
            foreach (var group in groups)
            {
                // ObjectsRecursive reaches members of nested groups, so an object in an inner
                // group is also recorded under the outer group; members that are not keys are
                // skipped.
                foreach (var o in group.ObjectsRecursive().OfType<IGH_ActiveObject>())
                    if (_groupsPerObject.TryGetValue(o, out var set)) set.Add(group);
            }
            // Drops recorded states for parameters no longer in the document, such as those of
            // deleted objects or removed inputs.
            if (_autoState.Count > 0)
            {
                var liveParams = new HashSet<IGH_Param>(
                    objects.OfType<IGH_Param>()
                           .Concat(objects.OfType<IGH_Component>().SelectMany(c => c.Params.Input)));

                foreach (var dead in _autoState.Keys.Where(p => !liveParams.Contains(p)).ToList())
                    _autoState.Remove(dead);
            }

            if (_debug) RhinoApp.WriteLine($"[FixWires] Rebuilt dictionary for {_groupsPerObject.Count} objects.");
        }

        static bool HasGroup(IGH_ActiveObject obj)
            => _groupsPerObject.TryGetValue(obj, out var set) && set.Count > 0;

        /// <summary>
        /// False when either object is null or absent from the map, so a source that is not a
        /// mapped object always counts as outside the groups.
        /// </summary>
        static bool HasGroupsInCommon(IGH_ActiveObject obj1, IGH_ActiveObject obj2)
        {
            if (obj1 == null || obj2 == null) return false;
            if (!_groupsPerObject.TryGetValue(obj1, out var set1)) return false;
            if (!_groupsPerObject.TryGetValue(obj2, out var set2)) return false;
            return set1.Overlaps(set2);
        }

        /// <summary>
        /// Each source is resolved to its top-level document object, so a component output counts
        /// as its component, and a component's inputs are judged by the component's own groups.
        /// Example: a component in groups A and B whose input has sources in group B and in no
        /// group keeps default, because the first source overlaps.
        /// </summary>
        static void FixInputs(IGH_ActiveObject obj)
        {
            if (obj == null) return;

            if (obj is IGH_Param param)
            {
                var sources = (param.Sources ?? Enumerable.Empty<IGH_Param>())
                    .Select(s => s.Attributes?.GetTopLevel?.DocObject)
                    .OfType<IGH_ActiveObject>()
                    .ToList();

                // The count check keeps inputs with no sources at default, since All is true for
                // an empty list.
                var crossGroup = sources.Count > 0 && sources.All(o => !HasGroupsInCommon(o, obj));
                var display = crossGroup ? GH_ParamWireDisplay.faint : GH_ParamWireDisplay.@default;
                ApplyAutoWireDisplay(param, display);
            }

            if (obj is IGH_Component comp)
            {
                foreach (var input in comp.Params.Input)
                {
                    var sources = (input.Sources ?? Enumerable.Empty<IGH_Param>())
                        .Select(s => s.Attributes?.GetTopLevel?.DocObject)
                        .OfType<IGH_ActiveObject>()
                        .ToList();

                    var crossGroup = sources.Count > 0 && sources.All(o => !HasGroupsInCommon(o, obj));
                    var display = crossGroup ? GH_ParamWireDisplay.faint : GH_ParamWireDisplay.@default;
                    ApplyAutoWireDisplay(input, display);
                }
            }
        }
    }
}

/*
 * Colours Grasshopper groups in the active document from the prefix of their nicknames, and can
 * also rename them. Handlers on the document and on each group lead into ApplyGroupColors. That
 * method asks TryComputeColorChange for each group's new colour and name, records one undo event
 * for the batch and only then writes the changes. _lastKnownNames, keyed by InstanceGuid, is
 * shared by the handlers so that ObjectChanged acts only when a nickname has changed. _attachedDoc
 * tracks the single document that holds the subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Undo;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Undo.Actions;
using Rhino;
using System.Drawing;

namespace Comma.GH.ColorGroups.ColorGroups
{

    public static partial class ColorGroupsManager
    {
        /// <summary>
        /// The setter writes to Grasshopper settings only when the value actually changes.
        /// </summary>
        public static bool Debug
        {
            get => _debug;
            set
            {
                if (_debug == value)
                {
                    return;
                }

                _debug = value;
                Instances.Settings.SetValue(SettingsKeyDebug, _debug);
            }
        }

        public static void ResetAll()
        {
            var doc = ActiveDoc;
            if (doc is null) return;

            ResetGroupColors(doc, doc.Objects.OfType<GH_Group>());
            Instances.ActiveCanvas?.Invalidate();
        }

        public static void ResetSelected()
        {
            var doc = ActiveDoc;
            if (doc is null) return;

            ResetGroupColors(doc, doc.SelectedObjects().OfType<GH_Group>());
            Instances.ActiveCanvas?.Invalidate();
        }

        /// <summary>
        /// Only groups whose colour differs from the current default are collected, so the undo
        /// history gets no empty entry. Each GH_GenericObjectAction is created before any colour is
        /// written, so undo restores the earlier colours.
        /// </summary>
        private static void ResetGroupColors(GH_Document doc, IEnumerable<GH_Group> groups)
        {
            var undoActions = new List<IGH_UndoAction>();
            var changedGroups = new List<GH_Group>();

            foreach (var grp in groups)
            {
                if (grp is null) continue;
                if (grp.Colour == GlobalColorOperations.CurrentDefaultGroupColor) continue;

                undoActions.Add(new GH_GenericObjectAction(grp));
                changedGroups.Add(grp);
            }

            if (changedGroups.Count == 0) return;

            doc.UndoUtil.RecordEvent(
                changedGroups.Count == 1 ? "Reset Group Color" : "Reset Group Colors",
                undoActions
            );

            foreach (var grp in changedGroups)
                grp.Colour = GlobalColorOperations.CurrentDefaultGroupColor;
        }

        /// <summary>
        /// Calling this twice for the same document does nothing. Switching to another document
        /// detaches from the old one first, so handlers stay on one document at a time.
        /// </summary>
        public static void AttachHandlers()
        {
            var doc = ActiveDoc;
            if (doc is null) return;

            if (doc == _attachedDoc) return;
            if (_attachedDoc != null) DetachHandlers();

            doc.ObjectsAdded += OnObjectsAdded;
            doc.ObjectsDeleted += OnObjectsDeleted;

            // Stored names are seeded with the current nicknames. The first ObjectChanged on a
            // group that has not been renamed then matches its stored name and is ignored.
            _lastKnownNames.Clear();
            foreach (var g in doc.Objects.OfType<GH_Group>())
            {
                _lastKnownNames[g.InstanceGuid] = g.NickName ?? string.Empty;
                g.ObjectChanged += OnGroupChanged;
            }

            _attachedDoc = doc;

            if (_debug)
                RhinoApp.WriteLine($"[ColorGroup] Handlers attached to: {doc.DisplayName}");
        }

        public static void DetachHandlers()
        {
            if (_attachedDoc is null) return;

            _attachedDoc.ObjectsAdded -= OnObjectsAdded;
            _attachedDoc.ObjectsDeleted -= OnObjectsDeleted;

            foreach (var grp in _attachedDoc.Objects.OfType<GH_Group>())
                grp.ObjectChanged -= OnGroupChanged;

            _lastKnownNames.Clear();

            if (_debug)
                RhinoApp.WriteLine($"[ColorGroup] Handlers detached from: {_attachedDoc.DisplayName}");

            _attachedDoc = null;
        }

        /// <summary>
        /// Removing the handler before adding it means a group that was already subscribed, for
        /// example one re-added by undo, never receives OnGroupChanged twice.
        /// </summary>
        private static void OnObjectsAdded(object sender, GH_DocObjectEventArgs e)
        {
            var groups = e.Objects.OfType<GH_Group>().ToList();
            foreach (var g in groups)
            {
                _lastKnownNames[g.InstanceGuid] = g.NickName ?? string.Empty;
                g.ObjectChanged -= OnGroupChanged;
                g.ObjectChanged += OnGroupChanged;
            }

            ApplyGroupColors(groups);

            if (_debug)
                RhinoApp.WriteLine(groups.Count > 0
                    ? "[ColorGroup] Groups added – colour applied, ObjectChanged attached."
                    : "[ColorGroup] Objects added – no groups.");
        }

        /// <summary>
        /// ObjectChanged also fires for colour edits, including the ones this class makes.
        /// Comparing nicknames limits recolouring to actual renames. A group with no stored name is
        /// treated as changed.
        /// </summary>
        private static void OnGroupChanged(object sender, EventArgs e)
        {
            if (sender is not GH_Group grp) return;

            string current = grp.NickName ?? string.Empty;

            if (_lastKnownNames.TryGetValue(grp.InstanceGuid, out var prev) && prev == current)
                return;

            _lastKnownNames[grp.InstanceGuid] = current;
            ApplyGroupColor(grp);
        }

        private static void ApplyGroupColor(GH_Group grp)
        {
            if (grp is null) return;
            ApplyGroupColors(new[] { grp });
        }

        /// <summary>
        /// One undo event covers the whole batch, named in the singular or plural by count. When no
        /// group needs a change, nothing is recorded.
        /// </summary>
        private static void ApplyGroupColors(IEnumerable<GH_Group> groups)
        {
            var doc = ActiveDoc;
            if (doc is null) return;

            var undoActions = new List<IGH_UndoAction>();
            // A null NewColor or NewName means that property stays as it is.
            var changedGroups = new List<(GH_Group Group, Color? NewColor, string NewName)>();

            foreach (var grp in groups)
            {
                if (!TryComputeColorChange(grp, out var newColor, out var newName))
                    continue;

                undoActions.Add(new GH_GenericObjectAction(grp));
                changedGroups.Add((grp, newColor, newName));
            }

            if (changedGroups.Count == 0)
                return;

            doc.UndoUtil.RecordEvent(
                changedGroups.Count == 1 ? "Color Group" : "Color Groups",
                undoActions
            );

            foreach (var (grp, newColor, newName) in changedGroups)
            {
                if (newColor.HasValue)
                    grp.Colour = newColor.Value;

                if (newName != null)
                    grp.NickName = newName;
            }
        }

        /// <summary>
        /// Example: with the prefix "s_", the nickname "s_inputs" splits into "s" and "inputs". The
        /// first key starting with "s_", ignoring case, is "s_settings", so that key's colour is
        /// used; with renaming on, the name becomes "inputs". A blank nickname reverts the group to
        /// the default colour.
        /// </summary>
        private static bool TryComputeColorChange(GH_Group grp, out Color? newColor, out string? newName)
        {
            newColor = null;
            newName = null;

            if (grp is null) return false;

            string nick = grp.NickName ?? string.Empty;

            if (string.IsNullOrWhiteSpace(nick))
            {
                if (grp.Colour == GlobalColorOperations.CurrentDefaultGroupColor)
                    return false;

                newColor = GlobalColorOperations.CurrentDefaultGroupColor;
                return true;
            }

            var parts = nick.Split('_');
            // A nickname with no underscore, such as "inputs", has no prefix, so its colour is
            // left untouched.
            if (parts.Length < 2)
                return false;

            // Trimming makes " s _x" produce the same prefix "s_" as "s_x".
            string prefix = parts[0].Trim() + "_";
            var match = GlobalColorOperations.CurrentPrefixColors
                .FirstOrDefault(x => x.Key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));

            // When nothing matches, FirstOrDefault returns a default pair whose key is null, which
            // this check catches.
            if (string.IsNullOrEmpty(match.Key))
            {
                if (_debug)
                {
                    var keys = string.Join(", ", GlobalColorOperations.CurrentPrefixColors.Keys);
                    RhinoApp.WriteLine($"[ColorGroup] Prefix '{prefix}' not found in [{keys}]. Leaving existing colour untouched.");
                }
                return false;
            }

            if (_debug)
                RhinoApp.WriteLine($"[ColorGroup] Coloring '{grp.NickName}' → prefix '{prefix}'.");

            // Renaming drops the first segment and keeps the rest joined: "s_a_b" becomes "a_b".
            string? renamedNick = _rename
                ? string.Join("_", parts.Skip(1))
                : null;

            bool colourChanged = grp.Colour != match.Value;
            bool nameChanged = _rename && renamedNick != nick;

            // False is returned when the group already has the matched colour and the name would
            // not change, so no undo step is recorded.
            if (!colourChanged && !nameChanged)
                return false;

            if (colourChanged)
                newColor = match.Value;

            if (nameChanged)
                newName = renamedNick;

            return true;
        }

        /// <summary>
        /// Re-seeds the stored names with the current nicknames before recolouring. Later
        /// ObjectChanged events are then compared against the names as they stand at this point.
        /// </summary>
        private static void RecolorAllGroups()
        {
            var doc = ActiveDoc;
            if (doc is null) return;

            var groups = doc.Objects.OfType<GH_Group>().ToList();
            foreach (var grp in groups)
            {
                _lastKnownNames[grp.InstanceGuid] = grp.NickName ?? string.Empty;
            }

            ApplyGroupColors(groups);
            Instances.ActiveCanvas?.Invalidate();
        }

        /// <summary>
        /// The handler unsubscribes itself, so it runs only for the first canvas created. It then
        /// hooks document switches on that canvas and attaches to the current document if the
        /// feature is enabled.
        /// </summary>
        private static void OnCanvasCreated(GH_Canvas canvas)
        {
            Instances.CanvasCreated -= OnCanvasCreated;

            canvas.DocumentChanged += ActiveCanvas_DocumentChanged;

            if (_enabled)
                AttachHandlers();
        }
    }
}

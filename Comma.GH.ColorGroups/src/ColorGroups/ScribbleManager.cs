using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Undo;
using Grasshopper.Kernel.Undo.Actions;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using Grasshopper;

namespace Comma.GH.ColorGroups.ColorGroups
{
    /// <summary>
    /// Provides scribble utilities for the Grasshopper canvas.
    /// </summary>
    public static partial class ScribbleManager
    {
        /// <summary>
        /// For each selected GH_Group with a non-empty NickName, creates a scribble with
        /// that text at the group's top-left corner and adds it to the group.
        /// </summary>
        public static void LabelSelectedGroups()
        {
            // Works on the active canvas only; no document means nothing happens.
            var doc = Instances.ActiveCanvas?.Document;
            if (doc == null) return;

            var groups = doc.SelectedObjects()
                .OfType<GH_Group>()
                .ToList();

            if (!groups.Any()) return;

            var undoEvents = new List<IGH_UndoAction>();
            int count = 0;

            foreach (var group in groups)
            {
                var text = group.NickName?.Trim();
                // Groups with a blank nickname get no label and are not counted.
                if (string.IsNullOrEmpty(text)) continue;

                // Create a new scribble inside the group's top-left corner
                var groupBounds = group.Attributes.Bounds;
                var newScribble = new GH_Scribble();
                newScribble.CreateAttributes();
                newScribble.Text = text;
                // The 4 unit inset keeps the label inside the group's border, e.g. a group at
                // (100, 50) puts the label at (104, 54).
                newScribble.Attributes.Pivot = new PointF(
                    groupBounds.Left + 4,
                    groupBounds.Top + 4
                );

                // Record group state for undo
                undoEvents.Add(new GH_GenericObjectAction(group));

                // Add the scribble to the canvas
                doc.AddObject(newScribble, false, int.MaxValue);
                // Both undo actions for each label go into one event, so a single undo removes
                // every label made by this call.
                undoEvents.Add(new GH_AddObjectAction(newScribble));
                newScribble.Attributes.PerformLayout();

                // Add the scribble to the group (so it moves with it)
                group.AddObject(newScribble.InstanceGuid);
                group.Attributes?.ExpireLayout();

                count++;
            }

            if (count > 0)
            {
                doc.UndoUtil.RecordEvent(
                    count == 1 ? "Label Group" : "Label Groups",
                    undoEvents
                );
            }
            Instances.ActiveCanvas?.Invalidate();
        }

        /// <summary>
        /// Font sizes move by 10 and are clamped to 5 through 100.
        /// </summary>
        private const float SizeStep = 10f;
        private const float MinSize = 5f;
        private const float MaxSize = 100f;

        /// <summary>
        /// Core resize: for each selected GH_Scribble, replaces it with a new instance
        /// whose font size is <paramref name="delta"/> points larger (or smaller).
        /// The new instance is placed at the same canvas position and wired into any
        /// containing group so group membership and movement are preserved.
        /// </summary>
        private static void ChangeSize(float delta)
        {
            var doc = Instances.ActiveCanvas?.Document;
            if (doc == null) return;

            // Reads selection from attributes rather than SelectedObjects, and skips scribbles
            // that have no attributes.
            var scribbles = doc.Objects
                .OfType<GH_Scribble>()
                .Where(s => s.Attributes != null && s.Attributes.Selected)
                .ToList();

            if (scribbles.Count == 0) return;

            var undoActions = new List<IGH_UndoAction>();
            int count = 0;

            foreach (var scribble in scribbles)
            {
                var oldFont = scribble.Font;
                if (oldFont == null) continue;

                // Clamping can leave the size unchanged, e.g. 100 plus 10 stays 100; such
                // scribbles are skipped and add no undo entry.
                float newSize = Math.Max(MinSize, Math.Min(MaxSize, oldFont.Size + delta));
                if (Math.Abs(newSize - oldFont.Size) < 0.001f) continue;

                var pivot = scribble.Attributes.Pivot;
                string text = scribble.Text;
                // Family, style and unit are kept so only the size changes.
                var newFont = new Font(oldFont.FontFamily, newSize, oldFont.Style, oldFont.Unit);

                // Record which groups contain this scribble BEFORE removing it
                var containingGroups = doc.Objects
                    .OfType<GH_Group>()
                    .Where(g => g.Objects()
                        .Any(o => o.InstanceGuid == scribble.InstanceGuid))
                    .ToList();

                // Undo-record the old scribble removal
                undoActions.Add(new GH_RemoveObjectAction(scribble));

                // Undo-record group membership before changes
                foreach (var grp in containingGroups)
                    undoActions.Add(new GH_GenericObjectAction(grp));

                // The scribble is replaced rather than edited because its font is set only through
                // the private field below.
                doc.RemoveObject(scribble, false);

                // Create the replacement with the new font size
                var replacement = new GH_Scribble();
                replacement.CreateAttributes();
                replacement.Text = text;
                // If the private field is not found, the replacement keeps the default font,
                // though it is still counted as resized.
                _fontField?.SetValue(replacement, newFont);
                replacement.Attributes.Pivot = pivot;
                // Keeps the replacement selected so repeated presses go on resizing the same
                // notes.
                replacement.Attributes.Selected = true;

                doc.AddObject(replacement, false, int.MaxValue);
                undoActions.Add(new GH_AddObjectAction(replacement));
                replacement.Attributes.PerformLayout();

                // Re-add to each group that contained the old scribble
                foreach (var grp in containingGroups)
                {
                    grp.AddObject(replacement.InstanceGuid);
                    grp.Attributes?.ExpireLayout();
                }

                count++;
            }

            if (count > 0)
            {
                doc.UndoUtil.RecordEvent(
                    count == 1 ? "Resize Scribble" : "Resize Scribbles",
                    undoActions);
            }
            Instances.ActiveCanvas?.Invalidate();
        }
    }
}

using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Rhino;
using GH_Instances = Grasshopper.Instances;

namespace Comma.GH.ColorGroups.ColorGroups
{
    public static class ScribbleManager
    {
        // ----------------- SETTINGS -----------------
        private const float SizeStep = 10f;
        /// <summary>
        /// Font sizes are clamped to the 5 to 200 range, in the font's own unit.
        /// </summary>
        private const float MinSize = 5f;
        private const float MaxSize = 200f;

        // ----------------- METHOD 3: LABEL GROUP -----------------

        /// <summary>
        /// Finds the selected group and creates a scribble with its nickname.
        /// </summary>
        public static void LabelSelectedGroups()
        {
            var doc = GH_Instances.ActiveCanvas?.Document;
            if (doc == null) return;

            var selectedGroups = doc.SelectedObjects().OfType<GH_Group>().ToList();
            if (selectedGroups.Count == 0) return;

            foreach (var group in selectedGroups)
            {
                // Get the group's nickname (which is NickName for GH_Group)
                string labelText = group.NickName?.Trim();
                // Groups with a blank or missing nickname get no label.
                if (string.IsNullOrEmpty(labelText)) continue;

                // Create the scribble
                RectangleF bounds = group.Attributes.Bounds;
                var scribble = new GH_Scribble();
                scribble.CreateAttributes();

                scribble.Text = labelText;

                // Position it at the top-left of the group, slightly inset
                scribble.Attributes.Pivot = new PointF(
                    bounds.Left + 4f,
                    bounds.Top + 4f
                );

                // Add to doc and to group
                doc.AddObject(scribble, false, int.MaxValue);
                // Layout runs after AddObject so that the bounds are computed before the group
                // takes in the scribble.
                scribble.Attributes.PerformLayout();
                group.AddObject(scribble.InstanceGuid);

                // Refresh layout
                group.Attributes?.ExpireLayout();
            }

            // Invalidate queues a repaint instead of drawing synchronously.
            GH_Instances.ActiveCanvas?.Invalidate();
        }

        // ----------------- METHOD 2: UPDATE SCRIBBLE SIZE -----------------

        /// <summary>
        /// Creates a font bigger/smaller for selected scribble(s).
        /// </summary>
        private static readonly FieldInfo _fontField =
        typeof(GH_Scribble).GetField("m_font", BindingFlags.NonPublic | BindingFlags.Instance);

        public static void IncreaseSelectedSize()
        {
            ChangeSize(+SizeStep);
        }

        public static void DecreaseSelectedSize()
        {
            ChangeSize(-SizeStep);
        }

        private static void ChangeSize(float delta)
        {
            var doc = GH_Instances.ActiveCanvas?.Document;
            if (doc == null) return;

            var selectedScribbles = doc.Objects
                .OfType<GH_Scribble>()
                .Where(s => s.Attributes != null && s.Attributes.Selected)
                .ToList();

            if (selectedScribbles.Count == 0) return;

            foreach (var scribble in selectedScribbles)
            {
                // Fonts can't be resized in place, so each scribble is rebuilt with a new font.
                Font oldFont = scribble.Font;
                if (oldFont == null) continue;

                // E.g. at size 198 with +10 the result clamps to 200; at 200 the change is under
                // 0.001, so the scribble is skipped.
                float newSize = Math.Max(MinSize, Math.Min(MaxSize, oldFont.Size + delta));
                if (Math.Abs(newSize - oldFont.Size) < 0.001f) continue;

                // Pivot and text are captured before removal, since the new scribble must copy
                // them.
                var pivot = scribble.Attributes.Pivot;
                string text = scribble.Text;

                // A new scribble gets a new InstanceGuid, so group membership is rebuilt from the
                // owners list.
                var newFont = new Font(oldFont.FontFamily, newSize, oldFont.Style, oldFont.Unit);

                // find owning groups
                var owners = doc.Objects
                    .OfType<GH_Group>()
                    .Where(g => g.ObjectsRecursive()
                                 .Any(o => o.InstanceGuid == scribble.InstanceGuid))
                    .ToList();

                // remove old
                doc.RemoveObject(scribble, false);

                // create new
                var newScribble = new GH_Scribble();
                // Attributes must exist before Pivot and Selected are set below.
                newScribble.CreateAttributes();
                newScribble.Text = text;

                // manually set font (since there's no settable Font property)
                _fontField?.SetValue(newScribble, newFont);

                newScribble.Attributes.Pivot = pivot;
                newScribble.Attributes.Selected = true;

                doc.AddObject(newScribble, false, int.MaxValue);

                // reinsert into groups
                foreach (var g in owners)
                    g.AddObject(newScribble.InstanceGuid);
            }

            GH_Instances.ActiveCanvas?.Invalidate();
        }
    }
}

/*
 * Hooks into Grasshopper's load sequence to add a top-level Comma menu to the editor and a tagged
 * block of canvas-toolbar items: colour swatches that group the selection, wire-display buttons
 * and a window-opacity box. If the editor does not exist yet when loading starts, both additions
 * wait for a Rhino idle tick that finds it. The toolbar is read from a private editor field and
 * kept in a static field. The tagged block is removed and rebuilt whenever the colour-group,
 * colour or wire-fix managers raise their change events. Typed opacity is parsed, clamped to
 * 20–100 percent and applied to the editor window.
 */
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Comma.GH.ColorGroups.ColorGroups;
using Comma.GH.ColorGroups.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Rhino;

namespace Comma.GH.ColorGroups
{
    public class GH_ScriptOrganizer : GH_AssemblyPriority
    {
        /// <summary>
        /// Set once the private toolbar field is found; while it is null, rebuilding does nothing.
        /// </summary>
        private static ToolStrip _toolbar;
        private static readonly ToolTip _opacityToolTip = new ToolTip();
        /// <summary>
        /// Last accepted opacity text, always in "N%" form because only CommitOpacityText writes
        /// it. Escape restores it, and unparsable input falls back to its digits.
        /// </summary>
        private static string _lastCommittedOpacityText = "100%";

        /// <summary>
        /// Every item this class adds carries one of these tags, so a rebuild can find and remove
        /// its own items without touching the toolbar's other items.
        /// </summary>
        internal const string ColorButtonTag    = "CommaColorButton";
        internal const string ColorSeparatorTag = "CommaColorSeparator";
        internal const string WireButtonTag     = "CommaWireButton";
        internal const string WireSeparatorTag  = "CommaWireSeparator";
        internal const string OpacityControlTag = "CommaOpacityControl";
        internal const string OpacitySeparatorTag = "CommaOpacitySeparator";
        private const int MinOpacityPercent = 20;
        private const int MaxOpacityPercent = 100;

        /// <summary>
        /// Returns the index of the first tagged item, or null when the toolbar holds none.
        /// </summary>
        public static int? FindBlockStartIndex(ToolStrip toolbar)
        {
            for (int i = 0; i < toolbar.Items.Count; i++)
            {
                string tag = toolbar.Items[i].Tag as string;
                if (tag == ColorSeparatorTag || tag == ColorButtonTag
                    || tag == WireSeparatorTag || tag == WireButtonTag
                    || tag == OpacitySeparatorTag || tag == OpacityControlTag)
                    return i;
            }
            return null;
        }

        public override GH_LoadingInstruction PriorityLoad()
        {
            // If the editor exists at load, the menu is added now. Otherwise OnIdleOnce retries on
            // each idle tick.
            if (Instances.DocumentEditor != null)
                AddTopLevelMenu(Instances.DocumentEditor);
            else
                Rhino.RhinoApp.Idle += OnIdleOnce;

            if (Instances.ActiveCanvas != null)
                AppendCanvasColorButtons(Instances.ActiveCanvas);
            else
                Instances.CanvasCreated += AppendCanvasColorButtons;

            return GH_LoadingInstruction.Proceed;
        }

        private void OnIdleOnce(object sender, EventArgs e)
        {
            if (Instances.DocumentEditor == null) return;
            // It unsubscribes only after the editor is found, so the handler keeps running on
            // every idle tick until then.
            Rhino.RhinoApp.Idle -= OnIdleOnce;
            AddTopLevelMenu(Instances.DocumentEditor);
        }


        private static void AppendCanvasColorButtons(GH_Canvas canvas)
        {
            // Detaches itself so a later canvas creation does not run it again.
            Instances.CanvasCreated -= AppendCanvasColorButtons;
            // The canvas is created while its editor is still being built, so the buttons wait
            // for the first idle tick that finds the editor.
            if (Instances.DocumentEditor == null)
            {
                Rhino.RhinoApp.Idle += AppendCanvasColorButtonsOnIdle;
                return;
            }

            // The toolbar is not public, so it is read through reflection. A missing field or a
            // non-ToolStrip value makes the method give up without adding anything.
            var field = typeof(GH_DocumentEditor).GetField("_CanvasToolbar",
                BindingFlags.NonPublic | BindingFlags.Instance);
            if (field == null) return;

            var toolbar = field.GetValue(Instances.DocumentEditor) as ToolStrip;
            if (toolbar == null) return;

            _toolbar = toolbar;
            // These subscriptions keep the toolbar block in step with the managers' state,
            // including colour additions and removals.
            ColorGroupsManager.EnabledChanged      += RebuildToolbarSections;
            GlobalColorOperations.ColorsChanged    += RebuildToolbarSections;
            FixWiresManager.EnabledChanged         += RebuildToolbarSections;
            RebuildToolbarSections();
        }

        private static void AppendCanvasColorButtonsOnIdle(object sender, EventArgs e)
        {
            if (Instances.DocumentEditor == null) return;
            Rhino.RhinoApp.Idle -= AppendCanvasColorButtonsOnIdle;
            AppendCanvasColorButtons(Instances.ActiveCanvas);
        }

        private static void RebuildToolbarSections()
        {
            if (_toolbar == null) return;

            // The list is snapshotted with ToList because removing items while enumerating Items
            // directly would break the enumeration.
            foreach (var item in _toolbar.Items.Cast<ToolStripItem>()
                         .Where(i => i.Tag as string == ColorButtonTag
                                  || i.Tag as string == ColorSeparatorTag
                                  || i.Tag as string == WireButtonTag
                                  || i.Tag as string == WireSeparatorTag
                                  || i.Tag as string == OpacityControlTag
                                  || i.Tag as string == OpacitySeparatorTag)
                         .ToList())
            {
                _toolbar.Items.Remove(item);
                // Each image is a new bitmap, since swatches and Resources getters both create one
                // per call. Disposing it here frees only this item's copy.
                item.Image?.Dispose();
                item.Dispose();
            }
            // The tooltip would otherwise keep the removed opacity boxes alive.
            _opacityToolTip.RemoveAll();

            // Sections are appended to the end of the toolbar in this order: colours, wires, then
            // opacity.
            AddColorButtons();
            AddWireButtons();
            AddOpacityControl();
        }

        private static void AddColorButtons()
        {
            var colors = GlobalColorOperations.CurrentPrefixColors;
            // With no colours defined, even the separator is skipped.
            if (colors.Count == 0) return;

            _toolbar.Items.Add(new ToolStripSeparator { Tag = ColorSeparatorTag });

            foreach (var kvp in colors)
            {
                Color  color = kvp.Value;
                string label = kvp.Key;
                var btn = new ToolStripButton
                {
                    Image       = CreateColorSwatch(color),
                    ToolTipText = label,
                    Tag         = ColorButtonTag
                };
                // Each button captures its own colour and label, so a click groups the selection
                // with the swatch that was clicked.
                btn.Click += (_, __) => GroupSelectedWithColor(color, label);
                _toolbar.Items.Add(btn);
            }
        }

        private static Bitmap CreateColorSwatch(Color color)
        {
            var bmp = new Bitmap(16, 16);
            using (var g = Graphics.FromImage(bmp))
                g.Clear(color);
            return bmp;
        }

        private static void AddWireButtons()
        {
            _toolbar.Items.Add(new ToolStripSeparator { Tag = WireSeparatorTag });
            AddWireButton("Default",  GH_ParamWireDisplay.@default);
            AddWireButton("Faint",    GH_ParamWireDisplay.faint);
            AddWireButton("Hidden",   GH_ParamWireDisplay.hidden);
        }

        private static void AddWireButton(string label, GH_ParamWireDisplay display)
        {
            var btn = new ToolStripButton
            {
                Image       = WireIcon(display),
                ToolTipText = "Set selected wires: " + label,
                Tag         = WireButtonTag
            };
            btn.Click += (_, __) => FixWiresManager.SetDisplaySelected(display);
            _toolbar.Items.Add(btn);
        }

        private static Bitmap WireIcon(GH_ParamWireDisplay display)
        {
            switch (display)
            {
                case GH_ParamWireDisplay.@default: return Resources.Default;
                case GH_ParamWireDisplay.faint:    return Resources.Faint;
                case GH_ParamWireDisplay.hidden:   return Resources.Hidden;
                // Any other display value yields a button with no image.
                default:                           return null;
            }
        }

        private static void AddOpacityControl()
        {
            _toolbar.Items.Add(new ToolStripSeparator { Tag = OpacitySeparatorTag });
            _toolbar.Items.Add(new ToolStripLabel("Opacity:") { Tag = OpacityControlTag });

            var opacityDropdown = new ToolStripComboBox
            {
                Tag         = OpacityControlTag,
                AutoToolTip = false
            };
            opacityDropdown.Items.AddRange(new object[] { "100%", "70%", "50%" });
            // The DropDown style lets the user type any percentage as well as pick a preset.
            opacityDropdown.DropDownStyle = ComboBoxStyle.DropDown;
            // The index is set before the handler is attached, so a rebuild does not re-apply
            // opacity.
            opacityDropdown.SelectedIndex = 0;
            opacityDropdown.SelectedIndexChanged += OpacityDropdown_SelectedIndexChanged;
            _toolbar.Items.Add(opacityDropdown);

            // Key and focus handling are attached only when the hosted ComboBox exists.
            if (opacityDropdown.ComboBox != null)
            {
                _opacityToolTip.SetToolTip(opacityDropdown.ComboBox, "Set the Grasshopper canvas window opacity");
                opacityDropdown.ComboBox.KeyDown += (s, e) =>
                {
                    if (e.KeyCode == Keys.Enter)
                    {
                        CommitOpacityText(opacityDropdown);
                        // SuppressKeyPress stops Enter from reaching the box's default key
                        // handling.
                        e.SuppressKeyPress = true;
                    }
                    else if (e.KeyCode == Keys.Escape)
                    {
                        // Escape reverts to the last committed text without applying anything, and
                        // puts the caret at the end.
                        opacityDropdown.ComboBox.Text = _lastCommittedOpacityText;
                        opacityDropdown.ComboBox.SelectionStart = opacityDropdown.ComboBox.Text.Length;
                        e.SuppressKeyPress = true;
                    }
                };
                // Leaving the box commits typed text, the same as pressing Enter.
                opacityDropdown.ComboBox.Leave += (s, e) => CommitOpacityText(opacityDropdown);
            }
        }

        private static void OpacityDropdown_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (sender is ToolStripComboBox comboBox)
                CommitOpacityText(comboBox);
        }

        private static void CommitOpacityText(ToolStripComboBox comboBox)
        {
            // Only digits are kept: "70%" gives 70, "7 0" gives 70 and "1.5" gives 15. Text with
            // no digits gives an empty string, which fails TryParse.
            var digits = new string(comboBox.Text.Where(char.IsDigit).ToArray());
            if (!int.TryParse(digits, out int percent))
            {
                // The committed text always contains digits, so this parse has a number to read.
                var fallback = new string(_lastCommittedOpacityText.Where(char.IsDigit).ToArray());
                percent = int.Parse(fallback);
            }

            // Clamping example: "150" becomes 100 and "5" becomes 20.
            percent = Math.Max(MinOpacityPercent, Math.Min(MaxOpacityPercent, percent));
            string displayText = percent.ToString() + "%";

            // The handler is detached while Text is set, so this programmatic change cannot
            // re-enter the commit.
            comboBox.SelectedIndexChanged -= OpacityDropdown_SelectedIndexChanged;
            comboBox.Text = displayText;
            comboBox.SelectedIndexChanged += OpacityDropdown_SelectedIndexChanged;

            _lastCommittedOpacityText = displayText;
            // The percentage maps to form opacity, for example 70 becomes 0.7.
            ApplyOpacity(percent / 100.0);
        }

        private static void ApplyOpacity(double opacity)
        {
            var form = Instances.DocumentEditor;
            // Form properties must be set on the UI thread, so the change is marshalled there when
            // called from another thread.
            if (form.InvokeRequired)
                form.Invoke(new MethodInvoker(() => form.Opacity = opacity));
            else
                form.Opacity = opacity;
        }

        // ── Group with color ──────────────────────────────────────────────────

        private static void GroupSelectedWithColor(Color color, string prefixKey)
        {
            GH_Document doc    = Instances.ActiveCanvas?.Document;
            GH_Canvas   canvas = Instances.ActiveCanvas;
            if (doc == null) return;

            List<IGH_DocumentObject> selected = doc.SelectedObjects();
            if (!selected.Any()) return;

            string groupName;
            if (ColorGroupsManager.RenameGroups)
            {
                // With RenameGroups on, everything up to the first underscore is dropped, so
                // "A_Inputs_Main" becomes "Inputs_Main". A key without an underscore is kept
                // whole.
                var parts = prefixKey.Split('_');
                groupName = parts.Length > 1 ? string.Join("_", parts.Skip(1)) : prefixKey;
            }
            else
            {
                groupName = prefixKey;
            }

            var group = new GH_Group
            {
                Colour   = color,
                NickName = groupName
            };

            // Members are added by InstanceGuid, so the group refers to the selected objects
            // without copying them.
            foreach (IGH_DocumentObject obj in selected)
                group.AddObject(obj.InstanceGuid);

            // The undo event is recorded before the group is added, so undo removes the new group.
            doc.UndoUtil.RecordAddObjectEvent("Color Group", group);
            doc.AddObject(group, false);
            doc.NewSolution(false);

            canvas.Refresh();
        }

        // ── Top-level Comma menu ──────────────────────────────────────────────

        private void AddTopLevelMenu(GH_DocumentEditor documentEditor)
        {
            if (documentEditor == null) return;
            // The tag check keeps repeated calls from adding a second Comma menu.
            if (documentEditor.MainMenuStrip.Items.Cast<ToolStripItem>()
                .Any(i => string.Equals(i.Tag as string, "CommaMenu"))) return;

            var commaMenu = new ToolStripMenuItem("&Comma") { Tag = "CommaMenu" };
            ColorGroups.CommaColorGroupsMenuBuilder.Build(commaMenu);
            documentEditor.MainMenuStrip.Items.Add(commaMenu);

            ReapplyMenuShortcuts(documentEditor);
        }

        private static void ReapplyMenuShortcuts(GH_DocumentEditor documentEditor)
        {
            try
            {
                // Re-runs the editor's private shortcut loader after the menu is added. If it is
                // absent or throws, the error is ignored and the menu stays as built.
                var method = typeof(GH_DocumentEditor).GetMethod(
                    "LoadCustomMenuShortcuts",
                    BindingFlags.NonPublic | BindingFlags.Instance);
                method?.Invoke(documentEditor, null);
            }
            catch { }
        }
    }
}

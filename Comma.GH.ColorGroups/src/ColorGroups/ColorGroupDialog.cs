/*
 * A modal settings dialog that edits prefix-to-color mappings, the canvas, panel and default group
 * colors, and the auto and log flags of three managers. The constructor copies the current values
 * from ColorGroupsManager, FixParamsManager, FixWiresManager and GlobalColorOperations into
 * checkboxes, working color fields and prefix rows, then builds the layout. All edits stay inside
 * the dialog until OK runs ApplySettings and then closes. Cancel, Escape or closing the window
 * writes nothing back. Each prefix row lives both in _rows and in _listContent, and the row
 * methods keep the two in step.
 */
using Eto.Drawing;
using Eto.Forms;
using System.Collections.Generic;
using System.Linq;

namespace Comma.GH.ColorGroups.ColorGroups
{
    public class ColorGroupDialog : Dialog
    {
        /// <summary>
        /// The visible stack of prefix rows; each item here matches one PrefixRow in _rows and is
        /// removed through the LayoutItem stored on that row.
        /// </summary>
        private readonly StackLayout _listContent;
        /// <summary>
        /// Working copies of the three global colors. Picking or resetting changes only these and
        /// their swatches; GlobalColorOperations receives them only in ApplySettings.
        /// </summary>
        private System.Drawing.Color _tempCanvasColor;
        private System.Drawing.Color _tempPanelColor;
        private System.Drawing.Color _tempDefaultGroupColor;
        private Panel _canvasSwatch;
        private Panel _panelSwatch;
        private Panel _defaultGroupSwatch;
        private CheckBox _colorGroupAutoCheck;
        private CheckBox _colorGroupRenameCheck;
        private CheckBox _colorGroupDebugCheck;
        private CheckBox _fixParamsAutoCheck;
        private CheckBox _fixParamsDebugCheck;
        private CheckBox _fixWiresAutoCheck;
        private CheckBox _fixWiresDebugCheck;

        /// <summary>
        /// Data side of the prefix rows, in display order. ApplySettings reads from this list, not
        /// from _listContent, so every add, remove or clear must touch both.
        /// </summary>
        private readonly List<PrefixRow> _rows = new List<PrefixRow>();

        // =====================================================================
        // CONSTRUCTOR
        // =====================================================================
        public ColorGroupDialog()
        {
            Title = "Comma Settings";
            Resizable = true;
            Padding = new Padding(10, 8, 10, 10);
            MinimumSize = new Size(420, 460);

            // Local factory; each checkbox starts from the matching manager's current static flag.
            CheckBox MakeCB(string text, bool val) => new CheckBox { Text = text, Checked = val };
            _colorGroupAutoCheck = MakeCB("Auto", ColorGroupsManager.Enabled);
            _colorGroupRenameCheck = MakeCB("Remove Prefix", ColorGroupsManager.RenameGroups);
            _colorGroupDebugCheck = MakeCB("Print Log", ColorGroupsManager.Debug);

            _fixParamsAutoCheck = MakeCB("Auto", FixParamsManager.Enabled);
            _fixParamsDebugCheck = MakeCB("Print Log", FixParamsManager.Debug);

            _fixWiresAutoCheck = MakeCB("Auto", FixWiresManager.Enabled);
            _fixWiresDebugCheck = MakeCB("Print Log", FixWiresManager.Debug);

            // Wraps the given controls in a vertically stacked, titled group box.
            GroupBox MakeGroup(string title, params Control[] items)
            {
                var content = new StackLayout
                {
                    Padding = new Padding(6, 4, 6, 6),
                    Spacing = 4
                };
                foreach (var item in items)
                    content.Items.Add(item);
                return new GroupBox { Text = title, Content = content };
            }

            var colorGroupFields = MakeGroup(
                "Color Group",
                _colorGroupAutoCheck, _colorGroupRenameCheck, _colorGroupDebugCheck);

            var fixParamsFields = MakeGroup(
                "Fix Params",
                _fixParamsAutoCheck, _fixParamsDebugCheck);

            var fixWiresFields = MakeGroup(
                "Fix Wire",
                _fixWiresAutoCheck, _fixWiresDebugCheck);

            // All three groups sit in one table row with scaling cells, so they share the dialog's
            // width when it is resized.
            var optionsLayout = new TableLayout
            {
                Spacing = new Size(6, 0),
                Rows =
                {
                    new TableRow(
                        new TableCell(colorGroupFields, true),
                        new TableCell(fixParamsFields, true),
                        new TableCell(fixWiresFields, true)
                    )
                }
            };

            // ---- Canvas / Panel Color section ----
            _tempCanvasColor = GlobalColorOperations.CurrentCanvasColor;
            _tempPanelColor = GlobalColorOperations.CurrentPanelColor;
            _tempDefaultGroupColor = GlobalColorOperations.CurrentDefaultGroupColor;

            _canvasSwatch = MakeSwatch(ToEto(_tempCanvasColor), "Click to change Canvas color");
            // The field is passed by ref so PickColor can overwrite it; it changes only if the
            // color dialog returns Ok.
            _canvasSwatch.MouseDown += (s, e) => PickColor(ref _tempCanvasColor, _canvasSwatch);
            var resetCanvas = MakeResetBtn();
            resetCanvas.Click += (s, e) =>
            {
                // Resets only the working copy and its swatch; the stored current color stays
                // unchanged until OK.
                _tempCanvasColor = GlobalColorOperations.DefaultCanvasColor;
                _canvasSwatch.BackgroundColor = ToEto(_tempCanvasColor);
            };

            _panelSwatch = MakeSwatch(ToEto(_tempPanelColor), "Click to change Panel color");
            _panelSwatch.MouseDown += (s, e) => PickColor(ref _tempPanelColor, _panelSwatch);
            var resetPanel = MakeResetBtn();
            resetPanel.Click += (s, e) =>
            {
                _tempPanelColor = GlobalColorOperations.DefaultPanelColor;
                _panelSwatch.BackgroundColor = ToEto(_tempPanelColor);
            };

            _defaultGroupSwatch = MakeSwatch(ToEto(_tempDefaultGroupColor), "Click to change default Group color");
            _defaultGroupSwatch.MouseDown += (s, e) => PickColor(ref _tempDefaultGroupColor, _defaultGroupSwatch);
            var resetDefaultGroup = MakeResetBtn();
            resetDefaultGroup.Click += (s, e) =>
            {
                _tempDefaultGroupColor = GlobalColorOperations.DefaultDefaultGroupColor;
                _defaultGroupSwatch.BackgroundColor = ToEto(_tempDefaultGroupColor);
            };

            var canvasTable = new TableLayout
            {
                Padding = new Padding(0, 4, 0, 4),
                Spacing = new Size(4, 3),
                Rows =
                {
                    MakeColorRow("Canvas Color", _canvasSwatch, resetCanvas),
                    MakeColorRow("Panel Color", _panelSwatch, resetPanel),
                    MakeColorRow("Group Color", _defaultGroupSwatch, resetDefaultGroup)
                }
            };

            // ---- Header row ----
            var headerTable = new TableLayout
            {
                Padding = new Padding(0, 2, 0, 2),
                Rows =
                {
                    new TableRow(
                        new TableCell(new Label
                        {
                            Text = "Prefix Groups",
                            VerticalAlignment = VerticalAlignment.Center,
                            Font = new Font(FontFamilies.Sans, 8f, FontStyle.Bold)
                        }, true),
                        new TableCell(new Label
                        {
                            Text = "Color",
                            VerticalAlignment = VerticalAlignment.Center,
                            TextAlignment = TextAlignment.Center,
                            Width = 40
                        }, false),
                        new TableCell(new Panel { Width = 28 }, false)
                    )
                }
            };

            // Stretch alignment makes each row fill the scroll area's width, so the text boxes
            // grow with the dialog.
            _listContent = new StackLayout { Spacing = 3, HorizontalContentAlignment = HorizontalAlignment.Stretch };
            var scroll = new Scrollable
            {
                Content = _listContent,
                Border = BorderType.None,
                BackgroundColor = Colors.Transparent
            };
            // Must run after _listContent is created, because AddRow appends to it.
            LoadCurrentSettings();

            // ---- Add ----
            var addBtn = new Button { Text = "+ Add" };
            // A new row starts with empty text and gray, and gets focus. If it is left empty,
            // ApplySettings skips it.
            addBtn.Click += (s, e) => AddRow("", System.Drawing.Color.Gray, true);

            // ---- Defaults / OK / Cancel ----
            var defaultBtn = new Button { Text = "Defaults" };
            defaultBtn.Click += (s, e) => RestoreDefaults();

            var okBtn = new Button { Text = "OK" };
            // ApplySettings must run before Close so the dialog's edits are written back first.
            okBtn.Click += (s, e) => { ApplySettings(); Close(); };

            var cancelBtn = new Button { Text = "Cancel" };
            cancelBtn.Click += (s, e) => Close();

            // Enter activates OK and Escape activates Cancel, so the keyboard follows the same
            // apply or discard paths as the buttons.
            DefaultButton = okBtn;
            AbortButton = cancelBtn;

            var mainLayout = new DynamicLayout { Spacing = new Size(0, 4) };
            mainLayout.Add(optionsLayout);
            mainLayout.Add(new Panel { Height = 1, BackgroundColor = Colors.DarkGray });
            mainLayout.Add(canvasTable);
            mainLayout.Add(new Panel { Height = 1, BackgroundColor = Colors.DarkGray });
            mainLayout.Add(headerTable);
            // yscale gives the prefix list all extra vertical space on resize, while the other
            // sections keep their size.
            mainLayout.Add(scroll, yscale: true);
            // The null entry is a scaling spacer that keeps Add on the left and pushes the other
            // buttons to the right.
            mainLayout.AddSeparateRow(addBtn, null, defaultBtn, okBtn, cancelBtn);

            Content = mainLayout;
            ClientSize = new Size(440, 500);
        }
        // =====================================================================
        // UI helpers
        // =====================================================================

        private static Panel MakeSwatch(Eto.Drawing.Color color, string tooltip) =>
            new Panel
            {
                Size = new Size(40, 20),
                BackgroundColor = color,
                ToolTip = tooltip,
                Cursor = Cursors.Pointer
            };

        private static Button MakeResetBtn() =>
            new Button { Text = "↺", Width = 28, ToolTip = "Reset to default" };

        private static TableRow MakeColorRow(string label, Panel swatch, Button reset) =>
            new TableRow(
                new TableCell(new Label { Text = label, VerticalAlignment = VerticalAlignment.Center }, true),
                new TableCell(swatch, false),
                new TableCell(reset, false)
            );

        /// <summary>
        /// Shows a color picker seeded with the current value. On Ok it updates both the working
        /// color and the swatch; on cancel it leaves both as they were.
        /// </summary>
        private void PickColor(ref System.Drawing.Color target, Panel swatch)
        {
            var dlg = new ColorDialog { Color = ToEto(target) };
            if (dlg.ShowDialog(this) == DialogResult.Ok)
            {
                target = ToDrawing(dlg.Color);
                swatch.BackgroundColor = dlg.Color;
            }
        }

        // =====================================================================
        // Row management
        // =====================================================================
        private void LoadCurrentSettings()
        {
            // Both collections are cleared before rebuilding so rows are not duplicated and stay
            // in step.
            _listContent.Items.Clear();
            _rows.Clear();

            var currentPrefixColors = GlobalColorOperations.CurrentPrefixColors;

            // Rows are built only from the current prefixes.
            foreach (var kvp in currentPrefixColors)
            {
                // Rows appear in the enumeration order of CurrentPrefixColors, and each row starts
                // with that entry's key and color.
                AddRow(kvp.Key, kvp.Value, false);
            }
        }

        /// <summary>
        /// The per-row state. TextBox is read at apply time, Color holds the picked color apart
        /// from the swatch, and LayoutItem is kept so the row can be removed from the stack.
        /// </summary>
        private class PrefixRow
        {
            public StackLayoutItem LayoutItem { get; set; }
            public TextBox TextBox { get; set; }
            public Panel Swatch { get; set; }
            public System.Drawing.Color Color { get; set; }
        }

        private void AddRow(string labelText, System.Drawing.Color initialColor, bool isNew)
        {
            // rowObj is captured by the swatch and remove handlers, so each row's buttons act only
            // on their own row.
            var rowObj = new PrefixRow { Color = initialColor };

            var textBox = new TextBox { Text = labelText, PlaceholderText = "e.g. m_mat" };
            rowObj.TextBox = textBox;

            var swatch = MakeSwatch(ToEto(initialColor), "Click to change color");
            // Same logic as PickColor, but it writes to rowObj.Color. A property cannot be passed
            // by ref, so the dialog is inlined here.
            swatch.MouseDown += (s, ev) =>
            {
                var dlg = new ColorDialog { Color = ToEto(rowObj.Color) };
                if (dlg.ShowDialog(this) == DialogResult.Ok)
                {
                    rowObj.Color = ToDrawing(dlg.Color);
                    rowObj.Swatch.BackgroundColor = dlg.Color;
                }
            };
            rowObj.Swatch = swatch;

            // x button to remove
            var removeBtn = new Button
            {
                Text = "×",
                Width = 28,
                ToolTip = "Remove"
            };
            removeBtn.Click += (s, ev) => RemoveRow(rowObj);

            var rowLayout = new TableLayout
            {
                Padding = new Padding(0),
                Spacing = new Size(4, 0),
                Rows =
                {
                    new TableRow(
                        new TableCell(textBox, true),
                        new TableCell(swatch, false),
                        new TableCell(removeBtn, false)
                    )
                }
            };

            // The same LayoutItem instance is stored and added, so RemoveRow can later remove
            // exactly this entry.
            rowObj.LayoutItem = new StackLayoutItem(rowLayout, HorizontalAlignment.Stretch, expand: false);
            _rows.Add(rowObj);
            _listContent.Items.Add(rowObj.LayoutItem);

            if (isNew)
                textBox.Focus();
        }

        /// <summary>
        /// Removes the row from the display and from the data list; the change takes effect only
        /// when OK is pressed.
        /// </summary>
        private void RemoveRow(PrefixRow row)
        {
            _listContent.Items.Remove(row.LayoutItem);
            _rows.Remove(row);
        }

        /// <summary>
        /// Replaces the dialog's copy of the colors and prefix rows with the defaults. The
        /// checkboxes are left as they are, and nothing is stored until OK.
        /// </summary>
        private void RestoreDefaults()
        {
            _listContent.Items.Clear();
            _rows.Clear();

            _tempCanvasColor = GlobalColorOperations.DefaultCanvasColor;
            _canvasSwatch.BackgroundColor = ToEto(_tempCanvasColor);

            _tempPanelColor = GlobalColorOperations.DefaultPanelColor;
            _panelSwatch.BackgroundColor = ToEto(_tempPanelColor);

            _tempDefaultGroupColor = GlobalColorOperations.DefaultDefaultGroupColor;
            _defaultGroupSwatch.BackgroundColor = ToEto(_tempDefaultGroupColor);

            foreach (var kvp in GlobalColorOperations.DefaultPrefixColors)
                AddRow(kvp.Key, kvp.Value, false);
        }

        /// <summary>
        /// Builds the prefix map from the rows, then writes colors, prefixes and flags to the
        /// globals. Keys compare ignoring case. For example, rows "Wall", "wall_" and "  " give one
        /// entry "Wall_" with the first row's color; the blank row is skipped.
        /// </summary>
        private void ApplySettings()
        {
            var dict = new Dictionary<string, System.Drawing.Color>(System.StringComparer.OrdinalIgnoreCase);
            foreach (var row in _rows)
            {
                string text = row.TextBox.Text?.Trim();
                if (string.IsNullOrEmpty(text)) continue;
                // An underscore is added only when none appears anywhere in the text. "wall"
                // becomes "wall_", while "a_b" stays unchanged.
                if (!text.Contains("_"))
                    text += "_";

                // When two rows give the same key (case-insensitive), the earlier row wins and
                // later ones are dropped silently.
                if (!dict.ContainsKey(text))
                    dict.Add(text, row.Color);
            }

            // All three colors are assigned before ApplyCanvasAndPanelColors is called, so the
            // call comes after the new values are in place.
            GlobalColorOperations.CurrentCanvasColor = _tempCanvasColor;
            GlobalColorOperations.CurrentPanelColor = _tempPanelColor;
            GlobalColorOperations.CurrentDefaultGroupColor = _tempDefaultGroupColor;
            GlobalColorOperations.ApplyCanvasAndPanelColors();
            GlobalColorOperations.SetPrefixColors(dict);
            // Checked is a nullable bool; an indeterminate (null) state is stored as false.
            ColorGroupsManager.Enabled = _colorGroupAutoCheck.Checked ?? false;
            ColorGroupsManager.RenameGroups = _colorGroupRenameCheck.Checked ?? false;
            ColorGroupsManager.Debug = _colorGroupDebugCheck.Checked ?? false;

            FixParamsManager.Enabled = _fixParamsAutoCheck.Checked ?? false;
            FixParamsManager.Debug = _fixParamsDebugCheck.Checked ?? false;

            FixWiresManager.Enabled = _fixWiresAutoCheck.Checked ?? false;
            FixWiresManager.Debug = _fixWiresDebugCheck.Checked ?? false;
        }

        /// <summary>
        /// Scales each 0–255 byte channel to Eto's 0–1 float range; for example, R = 51 becomes
        /// 0.2.
        /// </summary>
        private static Eto.Drawing.Color ToEto(System.Drawing.Color c) =>
            new Eto.Drawing.Color(c.R / 255f, c.G / 255f, c.B / 255f, c.A / 255f);

        /// <summary>
        /// Multiplies each channel back by 255 and truncates toward zero rather than rounding. For
        /// example, a channel of 0.5 gives 127.5, which becomes 127.
        /// </summary>
        private static System.Drawing.Color ToDrawing(Eto.Drawing.Color c) =>
            System.Drawing.Color.FromArgb((int)(c.A * 255), (int)(c.R * 255), (int)(c.G * 255), (int)(c.B * 255));
    }
}

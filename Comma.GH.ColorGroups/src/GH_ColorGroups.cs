/*
 * Hooks into Grasshopper's loading to add a "Comma" top-level menu to the editor and colored
 * buttons to the canvas toolbar. When the editor or canvas doesn't exist yet, setup waits for a
 * Rhino idle tick or the CanvasCreated event. The toolbar is found through a private field read by
 * reflection and kept in a static field. It is rebuilt whenever the manager's enabled state or the
 * global colors change. Each button wraps the selected canvas objects in a group of its color, and
 * buttons show only while ColorGroupsManager.Enabled is false.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Rhino;

namespace Comma.GH.ColorGroups;

public class GH_ColorGroups : GH_AssemblyPriority
{
    /// <summary>
    /// Stays null until the toolbar is found, and until then RebuildColorButtons does nothing.
    /// </summary>
    private static ToolStrip? _toolbar;
    /// <summary>
    /// These tags mark the items added here, so a rebuild removes only them and leaves the rest of
    /// the toolbar alone.
    /// </summary>
    private const string ColorButtonTag = "CommaColorButton";
    private const string ColorSeparatorTag = "CommaColorSeparator";

    public override GH_LoadingInstruction PriorityLoad()
    {
        if (Instances.DocumentEditor is not null)
            AddTopLevelMenu(Instances.DocumentEditor);
        else
            RhinoApp.Idle += OnIdleOnce;

        if (Instances.ActiveCanvas is not null)
            AppendCanvasColorButtons(Instances.ActiveCanvas);
        else
            Instances.CanvasCreated += AppendCanvasColorButtons;

        return GH_LoadingInstruction.Proceed;
    }

    /// <summary>
    /// Stays subscribed and checks again on each idle tick until the editor exists.
    /// </summary>
    private void OnIdleOnce(object? sender, EventArgs e)
    {
        if (Instances.DocumentEditor is null)
            return;

        RhinoApp.Idle -= OnIdleOnce;
        AddTopLevelMenu(Instances.DocumentEditor);
    }

    private static void AppendCanvasColorButtons(GH_Canvas canvas)
    {
        Instances.CanvasCreated -= AppendCanvasColorButtons;
        // The canvas is created while its editor is still being built, so the buttons wait for the
        // first idle tick that finds the editor.
        if (Instances.DocumentEditor is null)
        {
            RhinoApp.Idle += AppendCanvasColorButtonsOnIdle;
            return;
        }

        // The toolbar is read from a non-public field by name. If the field is missing or doesn't
        // hold a ToolStrip, no buttons are added and no error is raised.
        System.Reflection.FieldInfo? toolbarField = typeof(GH_DocumentEditor).GetField(
            "_CanvasToolbar",
            System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        if (toolbarField is null)
            return;

        if (toolbarField.GetValue(Instances.DocumentEditor) is not ToolStrip toolbar)
            return;

        _toolbar = toolbar;
        // Subscribing here means later changes to the enabled state or the colors rebuild the
        // buttons.
        ColorGroups.ColorGroupsManager.EnabledChanged += RebuildColorButtons;
        ColorGroups.GlobalColorOperations.ColorsChanged += RebuildColorButtons;
        RebuildColorButtons();
    }

    private static void AppendCanvasColorButtonsOnIdle(object? sender, EventArgs e)
    {
        if (Instances.DocumentEditor is null)
            return;

        RhinoApp.Idle -= AppendCanvasColorButtonsOnIdle;
        AppendCanvasColorButtons(Instances.ActiveCanvas);
    }

    private static void RebuildColorButtons()
    {
        if (_toolbar is null)
            return;

        // ToList copies the matches before any removal, because removing from Items while
        // enumerating it would break the enumeration.
        foreach (ToolStripItem item in _toolbar.Items.Cast<ToolStripItem>()
                     .Where(i => i.Tag as string == ColorButtonTag || i.Tag as string == ColorSeparatorTag)
                     .ToList())
        {
            _toolbar.Items.Remove(item);
            // The swatch bitmaps were created by CreateColorSwatch, so they are disposed along
            // with their buttons.
            item.Image?.Dispose();
            item.Dispose();
        }

        // This check comes after the removal, so turning Enabled on clears any buttons already
        // shown.
        if (ColorGroups.ColorGroupsManager.Enabled)
            return;

        IReadOnlyDictionary<string, Color> colors = ColorGroups.GlobalColorOperations.CurrentPrefixColors;
        if (colors.Count == 0)
            return;

        _toolbar.Items.Add(new ToolStripSeparator { Tag = ColorSeparatorTag });

        foreach (KeyValuePair<string, Color> kvp in colors)
        {
            Color color = kvp.Value;
            string label = kvp.Key;
            var btn = new ToolStripButton
            {
                Image = CreateColorSwatch(color),
                ToolTipText = label,
                Tag = ColorButtonTag
            };
            // Each handler captures its own entry's color and key.
            btn.Click += (_, _) => GroupSelectedWithColor(color, label);
            _toolbar.Items.Add(btn);
        }
    }

    /// <summary>
    /// Returns a 16x16 bitmap filled with the color. The Graphics is disposed here, while the
    /// bitmap belongs to the caller.
    /// </summary>
    private static Bitmap CreateColorSwatch(Color color)
    {
        var bmp = new Bitmap(16, 16);
        using Graphics g = Graphics.FromImage(bmp);
        g.Clear(color);
        return bmp;
    }

    private static void GroupSelectedWithColor(Color color, string prefixKey)
    {
        GH_Document? doc = Instances.ActiveCanvas?.Document;
        GH_Canvas? cnv = Instances.ActiveCanvas;
        if (doc is null)
            return;

        IReadOnlyList<IGH_DocumentObject> selected = doc.SelectedObjects();
        if (!selected.Any())
            return;

        string groupName = prefixKey;
        // With RenameGroups on, everything up to the first underscore is dropped: "A_Walls_Ext"
        // becomes "Walls_Ext", and "Walls" stays as it is.
        if (ColorGroups.ColorGroupsManager.RenameGroups)
        {
            var parts = prefixKey.Split('_');
            groupName = parts.Length > 1 ? string.Join("_", parts.Skip(1)) : prefixKey;
        }

        var group = new GH_Group
        {
            Colour = color,
            NickName = groupName
        };
        // Groups refer to their members by InstanceGuid.
        foreach (IGH_DocumentObject obj in selected)
            group.AddObject(obj.InstanceGuid);

        doc.AddObject(group, false, int.MaxValue);
        doc.NewSolution(false);
        cnv.Refresh();
    }

    private void AddTopLevelMenu(GH_DocumentEditor documentEditor)
    {
        if (documentEditor is null)
            return;

        // The "CommaMenu" tag keeps the menu from being added a second time.
        if (documentEditor.MainMenuStrip.Items.Cast<ToolStripItem>()
            .Any(i => string.Equals(i.Tag as string, "CommaMenu")))
            return;

        var headerMenu = new ToolStripMenuItem("&Comma") { Tag = "CommaMenu" };
        ColorGroups.CommaColorGroupsMenuBuilder.Build(headerMenu);
        documentEditor.MainMenuStrip.Items.Add(headerMenu);
    }
}

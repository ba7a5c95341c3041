using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Rhino;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Linq;
using System.Reflection.Emit;
using GH_Instances = Grasshopper.Instances;
using System.Windows.Forms;
using Grasshopper.Kernel.Types;
using Newtonsoft.Json;

namespace Comma.GH.ColorGroups.ColorGroups
{
    /// <summary>
    /// Holds the user's colour choices in memory and mirrors them to the Grasshopper settings
    /// store; every getter loads lazily on first use, and every setter saves at once.
    /// </summary>
    public static class GlobalColorOperations
    {
        // Settings key for persistent storage
        private const string SETTINGS_KEY = "Comma_ColorGroups_UserColors";
        /// <summary>
        /// Each colour is stored under its own key as a packed ARGB int, so any one of them can be
        /// missing while the others are present.
        /// </summary>
        private const string CANVAS_SETTINGS_KEY = "Comma_ColorGroups_CanvasColor";
        private const string PANEL_SETTINGS_KEY = "Comma_ColorGroups_PanelColor";
        private const string DEFAULT_GROUP_SETTINGS_KEY = "Comma_ColorGroups_DefaultGroupColor";

        // Current colors that can be modified (null means use defaults)
        private static Dictionary<string, Color> _currentPrefixColors = null;
        private static Color? _currentCanvasColor = null;
        private static Color? _currentPanelColor = null;
        private static Color? _currentDefaultGroupColor = null;
        
        // Public properties to access current colors
        public static IReadOnlyDictionary<string, Color> DefaultPrefixColors => _defaultPrefixColors;
        /// <summary>
        /// Loading happens on first read; after LoadSettings this is never null, because it falls
        /// back to a copy of the defaults.
        /// </summary>
        public static IReadOnlyDictionary<string, Color> CurrentPrefixColors 
        { 
            get 
            { 
                if (_currentPrefixColors == null) LoadSettings();
                return _currentPrefixColors; 
            } 
        }
        
        // Canvas and Panel color constants
        public static readonly Color DefaultCanvasColor = Color.FromArgb(255, 212, 208, 200);        // #D4D0C8
        public static readonly Color DefaultPanelColor = Color.FromArgb(255, 255, 250, 90);          // #FFFA5A
        public static readonly Color DefaultDefaultGroupColor = Color.FromArgb(255, 187, 165, 232); // Default Group base purple
        
        // Current canvas and panel colors
        public static Color CurrentCanvasColor 
        { 
            get 
            { 
                // LoadSettings fills all three nullable colours together, so the first read of any
                // one of them also sets the other two.
                if (!_currentCanvasColor.HasValue) LoadSettings();
                // The fallback here only matters if LoadSettings threw before reaching its own
                // fallbacks.
                return _currentCanvasColor ?? DefaultCanvasColor;
            }
            set 
            { 
                _currentCanvasColor = value;
                // Every assignment writes the whole settings file, prefix colours included.
                SaveSettings();
            }
        }
        
        public static Color CurrentPanelColor 
        { 
            get 
            { 
                if (!_currentPanelColor.HasValue) LoadSettings();
                return _currentPanelColor ?? DefaultPanelColor;
            }
            set 
            { 
                _currentPanelColor = value;
                SaveSettings();
            }
        }

        public static Color CurrentDefaultGroupColor
        {
            get
            {
                if (!_currentDefaultGroupColor.HasValue) LoadSettings();
                return _currentDefaultGroupColor ?? DefaultDefaultGroupColor;
            }
            set
            {
                _currentDefaultGroupColor = value;
                SaveSettings();
            }
        }
        
        /// <summary>
        /// Any exception is swallowed, so a failure leaves the skin partly updated and gives no
        /// message.
        /// </summary>
        public static void ApplyCanvasAndPanelColors()
        {
            try
            {
                // 1. Set the base colors in the Skin (Reference)
                GH_Skin.canvas_back = CurrentCanvasColor;
                GH_Skin.panel_back = CurrentPanelColor;

                // This runs after the skin colours but before the refresh, so the new group colour
                // is part of the same repaint.
                SetGrasshopperDefaultGroupColor(CurrentDefaultGroupColor);

                // 2. Refresh the Canvas to ensure the change is visible
                if (Instances.ActiveCanvas != null)
                {
                    // Refresh repaints the canvas immediately
                    Instances.ActiveCanvas.Refresh();
                }
            }
            catch { }
        }

        private static void SetGrasshopperDefaultGroupColor(Color color)
        {
            Type skinType = typeof(GH_Skin);
            // Candidate names are tried in order, and the first writable static Color property
            // wins; a name that is missing or of the wrong type just moves on to the next.
            foreach (string propertyName in new[] { "group_back", "group_fill", "group_colour", "GroupBack", "GroupColour" })
            {
                try
                {
                    PropertyInfo property = skinType.GetProperty(propertyName, BindingFlags.Public | BindingFlags.Static);
                    if (property != null && property.CanWrite && property.PropertyType == typeof(Color))
                    {
                        property.SetValue(null, color, null);
                        return;
                    }
                }
                catch { }
            }

            // Reached only if no GH_Skin property matched. It then tries static fields and
            // properties on GH_Group, public or not, and stops at the first one that is a Color.
            Type groupType = typeof(GH_Group);
            foreach (string memberName in new[] { "m_default_colour", "s_default_colour", "DefaultColour", "m_default_color", "s_default_color", "DefaultColor" })
            {
                try
                {
                    BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static;
                    FieldInfo field = groupType.GetField(memberName, flags);
                    if (field != null && field.FieldType == typeof(Color))
                    {
                        field.SetValue(null, color);
                        // break ends the search at the first match, just as the return does in the
                        // loop above.
                        break;
                    }

                    PropertyInfo property = groupType.GetProperty(memberName, flags);
                    if (property != null && property.CanWrite && property.PropertyType == typeof(Color))
                    {
                        property.SetValue(null, color, null);
                        break;
                    }
                }
                catch { }
            }
        }

        public static event Action ColorsChanged;

        /// <summary>
        /// Keys are normalised and compared without case, so "A" and "a_" collapse to one entry and
        /// the first one seen is kept; null or blank keys all become the empty string.
        /// </summary>
        public static void SetPrefixColors(IDictionary<string, Color> newColors)
        {
            // Create a new dictionary to avoid reference issues
            var colors = new Dictionary<string, Color>(StringComparer.OrdinalIgnoreCase);
            // A null newColors throws here, before anything is saved or changed.
            foreach (var kvp in newColors)
            {
                var normalized = NormalizePrefix(kvp.Key);
                if (!colors.ContainsKey(normalized))
                {
                    colors.Add(normalized, kvp.Value);
                }
            }
            _currentPrefixColors = colors;

            // Order matters: save first, then regroup with the new colours, then notify listeners,
            // so subscribers see the already applied state.
            SaveSettings();
            ColorGroupsManager.RunOnce();
            ColorsChanged?.Invoke(); 
        }

        public static void ResetToDefaults()
        {
            // A copy is taken so that later edits can never change the static defaults.
            _currentPrefixColors = CloneDictionary(_defaultPrefixColors);
            _currentCanvasColor = DefaultCanvasColor;
            _currentPanelColor = DefaultPanelColor;
            _currentDefaultGroupColor = DefaultDefaultGroupColor;
            SaveSettings();
            ApplyCanvasAndPanelColors(); // Apply canvas and panel color changes
            ColorGroupsManager.RunOnce(); // Reapply grouping
            ColorsChanged?.Invoke(); // Notify subscribers that colors have changed
        }

        /// <summary>
        /// A prefix with no underscore gets one appended, e.g. "a" becomes "a_"; one that already
        /// has an underscore anywhere, e.g. "r_references", is left unchanged.
        /// </summary>
        private static string NormalizePrefix(string prefix)
        {
            if (string.IsNullOrWhiteSpace(prefix)) return string.Empty;

            // Check if it contains an underscore
            if (!prefix.Contains("_"))
            {
                return prefix + "_";
            }
            return prefix;
        }

        // Helper to create deep copies of dictionaries
        private static Dictionary<string, Color> CloneDictionary(Dictionary<string, Color> source)
        {
            var newDict = new Dictionary<string, Color>(StringComparer.OrdinalIgnoreCase);
            foreach (var kvp in source)
            {
                newDict[kvp.Key] = kvp.Value;
            }
            return newDict;
        }

        // --- SETTINGS PERSISTENCE METHODS ---

        private static void SaveSettings()
        {
            try
            {
                // 1. Serialize Prefix Colors to JSON
                var simpleDict = new Dictionary<string, int>();
                // Throws if prefix colours were never loaded; the catch below only logs it, so
                // nothing is written in that case.
                foreach (var kvp in _currentPrefixColors)
                {
                    // ToArgb keeps the alpha channel, so the semi-transparent defaults (alpha 150)
                    // round-trip exactly.
                    simpleDict[kvp.Key] = kvp.Value.ToArgb();
                }

                string json = JsonConvert.SerializeObject(simpleDict);
                Instances.Settings.SetValue(SETTINGS_KEY, json);

                // 2. Save Canvas and Panel Colors
                if (_currentCanvasColor.HasValue)
                {
                    Instances.Settings.SetValue(CANVAS_SETTINGS_KEY, _currentCanvasColor.Value.ToArgb());
                }
                if (_currentPanelColor.HasValue)
                {
                    Instances.Settings.SetValue(PANEL_SETTINGS_KEY, _currentPanelColor.Value.ToArgb());
                }
                if (_currentDefaultGroupColor.HasValue)
                {
                    Instances.Settings.SetValue(DEFAULT_GROUP_SETTINGS_KEY, _currentDefaultGroupColor.Value.ToArgb());
                }

                Instances.Settings.WritePersistentSettings();
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine($"Error saving Comma Color settings: {ex.Message}");
            }
        }

        private static void LoadSettings()
        {
            // 1. Load Prefix Colors
            try
            {
                // ConstainsEntry is the Grasshopper settings API name as it stands.
                if (Instances.Settings.ConstainsEntry(SETTINGS_KEY))
                {
                    string json = Instances.Settings.GetValue(SETTINGS_KEY, string.Empty);
                    if (!string.IsNullOrEmpty(json))
                    {
                        // JSON that is malformed or the literal "null" ends in the catch, and the
                        // defaults are used instead.
                        var loadedDict = JsonConvert.DeserializeObject<Dictionary<string, int>>(json);
                        var newColors = new Dictionary<string, Color>(StringComparer.OrdinalIgnoreCase);
                        foreach (var kvp in loadedDict)
                        {
                            newColors[kvp.Key] = Color.FromArgb(kvp.Value);
                        }
                        _currentPrefixColors = newColors;
                    }
                }
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine($"Error loading Comma Color settings: {ex.Message}");
            }

            // Fallback if load failed or empty
            if (_currentPrefixColors == null)
            {
                // The fallback is a fresh copy, so later SetPrefixColors calls never touch
                // _defaultPrefixColors.
                _currentPrefixColors = CloneDictionary(_defaultPrefixColors);
            }

            // 2. Load Canvas & Panel Colors
            try
            {
                if (Instances.Settings.ConstainsEntry(CANVAS_SETTINGS_KEY))
                {
                    // The default argument is only reached if the entry vanishes between the check
                    // and the read.
                    int argb = Instances.Settings.GetValue(CANVAS_SETTINGS_KEY, DefaultCanvasColor.ToArgb());
                    _currentCanvasColor = Color.FromArgb(argb);
                }
                if (Instances.Settings.ConstainsEntry(PANEL_SETTINGS_KEY))
                {
                    int argb = Instances.Settings.GetValue(PANEL_SETTINGS_KEY, DefaultPanelColor.ToArgb());
                    _currentPanelColor = Color.FromArgb(argb);
                }
                if (Instances.Settings.ConstainsEntry(DEFAULT_GROUP_SETTINGS_KEY))
                {
                    int argb = Instances.Settings.GetValue(DEFAULT_GROUP_SETTINGS_KEY, DefaultDefaultGroupColor.ToArgb());
                    _currentDefaultGroupColor = Color.FromArgb(argb);
                }
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine($"Error loading Canvas/Panel settings: {ex.Message}");
            }

            // Fallback for canvas/panel
            if (!_currentCanvasColor.HasValue) _currentCanvasColor = DefaultCanvasColor;
            if (!_currentPanelColor.HasValue) _currentPanelColor = DefaultPanelColor;
            if (!_currentDefaultGroupColor.HasValue) _currentDefaultGroupColor = DefaultDefaultGroupColor;
        }

        // Default Colors
        private static readonly Dictionary<string, Color> _defaultPrefixColors = new Dictionary<string, Color>(StringComparer.OrdinalIgnoreCase)
        {
            { "r_references", Color.FromArgb(150, 255, 231, 54) },   // #FFE736
            { "s_settings", Color.FromArgb(150, 245, 243, 237) },     // #F5F3ED
            { "a_analysis", Color.FromArgb(150, 255, 189, 189) },     // #FFBDBD
            { "i_intermediateOutputs", Color.FromArgb(150, 232, 224, 255) }, // #E8E0FF
            { "o_outputs", Color.FromArgb(150, 156, 255, 215) },      // #9CFFD7
            { "u_updated", Color.FromArgb(150, 242, 63, 63) },        // #F23F3F
            { "od_outdated", Color.FromArgb(150, 97, 97, 97) }        // #616161
        };
    }
}

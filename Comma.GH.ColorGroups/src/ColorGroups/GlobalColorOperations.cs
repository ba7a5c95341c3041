/*
 * Keeps the user's prefix-to-colour map and the canvas, panel and default group colours in static
 * fields, filled on first use from Grasshopper's persistent settings and written back on every
 * change. The first read of a property calls LoadSettings, which sets all four fields and falls
 * back to defaults for anything missing or unreadable, so later reads do not touch the settings
 * again. Setters and SetPrefixColors update a field and then call SaveSettings.
 * ApplyCanvasAndPanelColors pushes the three single colours into the skin and repaints the active
 * canvas.
 */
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
    public static partial class GlobalColorOperations
    {
        // Settings key for persistent storage
        private const string SETTINGS_KEY = "Comma_ColorGroups_UserColors";
        /// <summary>
        /// Each single colour is stored under its own key as an ARGB int, separate from the JSON
        /// string that holds the prefix colours.
        /// </summary>
        private const string CANVAS_SETTINGS_KEY = "Comma_ColorGroups_CanvasColor";
        private const string PANEL_SETTINGS_KEY = "Comma_ColorGroups_PanelColor";
        private const string DEFAULT_GROUP_SETTINGS_KEY = "Comma_ColorGroups_DefaultGroupColor";

        // Current colors that can be modified (null means use defaults)
        private static Dictionary<string, Color> _currentPrefixColors = null;
        /// <summary>
        /// These are null until LoadSettings runs, and it leaves each of the three with a value,
        /// loaded or default; the getters use HasValue to tell whether loading is done.
        /// </summary>
        private static Color? _currentCanvasColor = null;
        private static Color? _currentPanelColor = null;
        private static Color? _currentDefaultGroupColor = null;
        
        // Public properties to access current colors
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
                if (!_currentCanvasColor.HasValue) LoadSettings();
                return _currentCanvasColor ?? DefaultCanvasColor;
            }
            set 
            { 
                // Loads first, so the save has the prefix colours and a later load keeps this value.
                if (_currentPrefixColors == null) LoadSettings();
                _currentCanvasColor = value;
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
                // This uses the same load-before-save order as the canvas setter, for the same
                // reason.
                if (_currentPrefixColors == null) LoadSettings();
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
                if (_currentPrefixColors == null) LoadSettings();
                _currentDefaultGroupColor = value;
                SaveSettings();
            }
        }
        
        /// <summary>
        /// Reading the three properties here may trigger LoadSettings. The colours are written into
        /// GH_Skin's static fields, and the active canvas is repainted only if one exists. Any
        /// exception is swallowed without a log line, unlike the save and load paths.
        /// </summary>
        public static void ApplyCanvasAndPanelColors()
        {
            try
            {
                // 1. Set the base colors in the Skin (Reference)
                GH_Skin.canvas_back = CurrentCanvasColor;
                GH_Skin.panel_back = CurrentPanelColor;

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

        public static void SetPrefixColors(IDictionary<string, Color> newColors)
        {
            // Create a new dictionary to avoid reference issues
            var colors = new Dictionary<string, Color>(StringComparer.OrdinalIgnoreCase);
            // Keys are normalized and compared case-insensitively, and the first key wins: given
            // {"Data": red, "data_": blue}, both become the same key and red is kept. Blank or
            // whitespace keys all collapse into one empty-string entry.
            foreach (var kvp in newColors)
            {
                var normalized = NormalizePrefix(kvp.Key);
                if (!colors.ContainsKey(normalized))
                {
                    colors.Add(normalized, kvp.Value);
                }
            }
            // The field is replaced rather than edited, so a dictionary already handed out by
            // CurrentPrefixColors keeps its old contents.
            _currentPrefixColors = colors;

            // The new map is in the field and saved before ColorGroupsManager.RunOnce and the
            // ColorsChanged event run, so anything they read through CurrentPrefixColors is
            // already the new map.
            SaveSettings();
            ColorGroupsManager.RunOnce();
            ColorsChanged?.Invoke(); 
        }

        /// <summary>
        /// An underscore is appended only when the prefix has none anywhere: "Data" becomes
        /// "Data_", while "my_data" and "_x" are returned unchanged. Null or whitespace gives the
        /// empty string.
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
            // Keys that differ only by case collapse here, and the later one overwrites the
            // earlier, because the indexer assigns rather than adds.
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
            // Every prefix colour is written as its ARGB int, the form LoadSettings turns back
            // with Color.FromArgb(int). A null prefix map makes the loop throw; the catch then
            // logs the message, and none of the entries below are set or written out.
            try
            {
                // 1. Serialize Prefix Colors to JSON
                var simpleDict = new Dictionary<string, int>();
                foreach (var kvp in _currentPrefixColors)
                {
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

        /// <summary>
        /// Each field is filled from its stored entry, and a field whose entry is missing is left
        /// as it was. Anything still null afterwards is set to its default.
        /// </summary>
        private static void LoadSettings()
        {
            // 1. Load Prefix Colors
            try
            {
                if (Instances.Settings.ConstainsEntry(SETTINGS_KEY))
                {
                    string json = Instances.Settings.GetValue(SETTINGS_KEY, string.Empty);
                    // A missing or empty entry leaves the map as it was. Stored JSON "null"
                    // deserializes to null, so the loop throws, and the catch logs it; the
                    // fallback below then supplies the defaults.
                    if (!string.IsNullOrEmpty(json))
                    {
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
                // The defaults are cloned so that _currentPrefixColors never shares an instance
                // with _defaultPrefixColors.
                _currentPrefixColors = CloneDictionary(_defaultPrefixColors);
            }

            // 2. Load Canvas & Panel Colors
            try
            {
                if (Instances.Settings.ConstainsEntry(CANVAS_SETTINGS_KEY))
                {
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
    }
}

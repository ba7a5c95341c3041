using Grasshopper;
using Grasshopper.GUI.Canvas;
using Newtonsoft.Json;
using Rhino;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Comma.GH.ColorGroups.ColorGroups
{
    /// <summary>
    /// Static store for user colours; every getter loads persisted settings lazily on first access,
    /// so nothing is read from settings until a colour is asked for.
    /// </summary>
    public static class GlobalColorOperations
    {
        // ── Defaults ────────────────────────────────────────────────────────────
        public static readonly Color DefaultCanvasColor      = Color.FromArgb(255, 212, 208, 200);
        public static readonly Color DefaultPanelColor       = Color.FromArgb(255, 255, 250,  90);
        public static readonly Color DefaultDefaultGroupColor = Color.FromArgb(255, 187, 165, 232);

        /// <summary>
        /// Keys compare case-insensitively, so "R_References" and "r_references" name the same
        /// prefix. Alpha 150 keeps prefixed groups partly transparent, while the canvas, panel and
        /// default group colours are fully opaque.
        /// </summary>
        private static readonly Dictionary<string, Color> _defaultPrefixColors = new Dictionary<string, Color>(StringComparer.OrdinalIgnoreCase)
        {
            { "r_references",         Color.FromArgb(150, 255, 231,  54) },
            { "s_settings",           Color.FromArgb(150, 245, 243, 237) },
            { "a_analysis",           Color.FromArgb(150, 255, 189, 189) },
            { "i_intermediateOutputs",Color.FromArgb(150, 232, 224, 255) },
            { "o_outputs",            Color.FromArgb(150, 156, 255, 215) },
            { "u_updated",            Color.FromArgb(150, 242,  63,  63) },
            { "od_outdated",          Color.FromArgb(150,  97,  97,  97) }
        };

        /// <summary>
        /// Exposes the defaults read-only; ResetToDefaults copies them, so edits to the current
        /// colours never touch this table.
        /// </summary>
        public static IReadOnlyDictionary<string, Color> DefaultPrefixColors => _defaultPrefixColors;

        // ── Runtime state ────────────────────────────────────────────────────────
        private static Dictionary<string, Color> _currentPrefixColors = null;
        private static Color? _currentCanvasColor      = null;
        private static Color? _currentPanelColor       = null;
        private static Color? _currentDefaultGroupColor = null;

        // ── Settings keys ────────────────────────────────────────────────────────
        private const string SETTINGS_KEY          = "Comma_ColorGroups_UserColors";
        private const string CANVAS_SETTINGS_KEY   = "Comma_ColorGroups_CanvasColor";
        private const string PANEL_SETTINGS_KEY    = "Comma_ColorGroups_PanelColor";
        private const string DEFAULT_GROUP_SETTINGS_KEY = "Comma_ColorGroups_DefaultGroupColor";

        // ── Public properties ────────────────────────────────────────────────────
        public static IReadOnlyDictionary<string, Color> CurrentPrefixColors
        {
            get
            {
                // A null map means settings have not been loaded yet; LoadSettings always leaves
                // it non-null.
                if (_currentPrefixColors == null) LoadSettings();
                return _currentPrefixColors;
            }
        }

        public static Color CurrentCanvasColor
        {
            get
            {
                // The fallback after the load is defensive, since LoadSettings fills every
                // nullable colour with its default.
                if (_currentCanvasColor == null) LoadSettings();
                return _currentCanvasColor ?? DefaultCanvasColor;
            }
            // Each assignment writes all settings to disk, so setting three colours in a row saves
            // three times.
            set { _currentCanvasColor = value; SaveSettings(); }
        }

        public static Color CurrentPanelColor
        {
            get
            {
                if (_currentPanelColor == null) LoadSettings();
                return _currentPanelColor ?? DefaultPanelColor;
            }
            set { _currentPanelColor = value; SaveSettings(); }
        }

        public static Color CurrentDefaultGroupColor
        {
            get
            {
                if (_currentDefaultGroupColor == null) LoadSettings();
                return _currentDefaultGroupColor ?? DefaultDefaultGroupColor;
            }
            set { _currentDefaultGroupColor = value; SaveSettings(); }
        }

        /// <summary>Apply the current canvas + panel colors to the live Grasshopper GUI.</summary>
        public static void ApplyCanvasAndPanelColors()
        {
            try
            {
                // Writes straight into the shared skin, so the change affects every canvas drawn
                // after the refresh, not only new objects.
                Grasshopper.GUI.Canvas.GH_Skin.canvas_back = CurrentCanvasColor;
                Grasshopper.GUI.Canvas.GH_Skin.panel_back  = CurrentPanelColor;
                // Reflection lookup may find no writable member, in which case the default group
                // colour silently stays unchanged.
                SetGrasshopperDefaultGroupColor(CurrentDefaultGroupColor);
                Grasshopper.Instances.ActiveCanvas?.Refresh();
            }
            catch { /* best-effort */ }
        }

        /// <summary>
        /// Tries to push the Default Group Color into Grasshopper via reflection
        /// across multiple known static field/property paths.
        /// </summary>
        private static void SetGrasshopperDefaultGroupColor(Color color)
        {
            Type skinType = typeof(Grasshopper.GUI.Canvas.GH_Skin);
            // Tried in order; the first writable static Color property wins and the group type
            // lookup below is skipped entirely.
            string[] skinPropertyNames = { "group_back", "group_fill", "group_colour", "GroupBack", "GroupColour" };
            foreach (string propName in skinPropertyNames)
            {
                try
                {
                    var prop = skinType.GetProperty(propName,
                        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
                    // The type check matters: a member with one of these names but another type is
                    // passed over instead of throwing on SetValue.
                    if (prop != null && prop.CanWrite && prop.PropertyType == typeof(Color))
                    { prop.SetValue(null, color); return; }
                }
                catch { }
            }

            Type groupType = typeof(Grasshopper.Kernel.Special.GH_Group);
            string[] groupFieldNames = {
                "m_default_colour", "s_default_colour", "DefaultColour",
                "m_default_color",  "s_default_color",  "DefaultColor"
            };
            foreach (string fieldName in groupFieldNames)
            {
                try
                {
                    // NonPublic is included because the group default may live in a private static
                    // field.
                    var staticFlags = System.Reflection.BindingFlags.Static |
                                      System.Reflection.BindingFlags.Public  |
                                      System.Reflection.BindingFlags.NonPublic;
                    var field = groupType.GetField(fieldName, staticFlags);
                    // For each name the field is tried before a property of the same name; break
                    // stops at the first successful write.
                    if (field?.FieldType == typeof(Color)) { field.SetValue(null, color); break; }
                    var prop2 = groupType.GetProperty(fieldName, staticFlags);
                    if (prop2 != null && prop2.CanWrite && prop2.PropertyType == typeof(Color))
                    { prop2.SetValue(null, color); break; }
                }
                catch { }
            }
        }

        /// <summary>Raised after the prefix colors are set or all colors are reset.</summary>
        public static event Action ColorsChanged;

        /// <summary>Applies a new set of prefix→color mappings, persists them, and fires ColorsChanged.</summary>
        public static void SetPrefixColors(IDictionary<string, Color> newColors)
        {
            // Prefixes without an underscore get one appended, so "r" and "r_" collapse to one
            // key; on such a duplicate the first entry in enumeration order is kept.
            var normalized = new Dictionary<string, Color>(StringComparer.OrdinalIgnoreCase);
            foreach (var kvp in newColors)
            {
                string key = NormalizePrefix(kvp.Key);
                // Blank or whitespace keys all normalise to the empty string, so at most one of
                // them survives.
                if (!normalized.ContainsKey(key)) normalized.Add(key, kvp.Value);
            }
            // Replaces the map rather than merging, so prefixes missing from newColors are
            // dropped.
            _currentPrefixColors = normalized;
            SaveSettings();
            ColorsChanged?.Invoke();
        }

        /// <summary>Restores all colors to their factory defaults and re-applies them live.</summary>
        public static void ResetToDefaults()
        {
            // Cloned so later SetPrefixColors or loads cannot alias the shared defaults table.
            _currentPrefixColors       = CloneDictionary(_defaultPrefixColors);
            _currentCanvasColor        = DefaultCanvasColor;
            _currentPanelColor         = DefaultPanelColor;
            _currentDefaultGroupColor  = DefaultDefaultGroupColor;
            // Order matters: state is saved and pushed to the skin before groups are recoloured
            // and listeners are notified.
            SaveSettings();
            ApplyCanvasAndPanelColors();
            ColorGroupsManager.RunOnce();
            ColorsChanged?.Invoke();
        }

        // ── Helpers ───────────────────────────────────────────────────────────────
        private static string NormalizePrefix(string prefix)
        {
            if (string.IsNullOrWhiteSpace(prefix)) return string.Empty;
            // Any prefix already holding an underscore anywhere is left as it is, e.g. "my_x"
            // stays unchanged while "my" becomes "my_".
            return prefix.Contains("_") ? prefix : prefix + "_";
        }

        private static Dictionary<string, Color> CloneDictionary(Dictionary<string, Color> source)
        {
            var clone = new Dictionary<string, Color>(StringComparer.OrdinalIgnoreCase);
            foreach (var kvp in source) clone[kvp.Key] = kvp.Value;
            return clone;
        }

        /// <summary>
        /// Assumes _currentPrefixColors is non-null; if it is null the loop throws and the error is
        /// only logged, so nothing is written.
        /// </summary>
        private static void SaveSettings()
        {
            try
            {
                // Colours are stored as packed ARGB integers, for example opaque white is -1, so
                // alpha survives the round trip.
                var argbDict = new Dictionary<string, int>();
                foreach (var kvp in _currentPrefixColors)
                    argbDict[kvp.Key] = kvp.Value.ToArgb();

                string json = JsonConvert.SerializeObject(argbDict);
                Instances.Settings.SetValue(SETTINGS_KEY, json);

                // A colour still null is not written, leaving any earlier stored value in place.
                if (_currentCanvasColor.HasValue)
                    Instances.Settings.SetValue(CANVAS_SETTINGS_KEY,
                        _currentCanvasColor.Value.ToArgb());

                if (_currentPanelColor.HasValue)
                    Instances.Settings.SetValue(PANEL_SETTINGS_KEY,
                        _currentPanelColor.Value.ToArgb());

                if (_currentDefaultGroupColor.HasValue)
                    Instances.Settings.SetValue(DEFAULT_GROUP_SETTINGS_KEY,
                        _currentDefaultGroupColor.Value.ToArgb());

                Instances.Settings.WritePersistentSettings();
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine("Error saving Comma Color settings: " + ex.Message);
            }
        }

        private static void LoadSettings()
        {
            try
            {
                // Prefix colours and the other three colours are loaded in separate try blocks so
                // a bad JSON entry does not stop the canvas, panel and group colours from loading.
                if (Instances.Settings.ConstainsEntry(SETTINGS_KEY))
                {
                    string json = Instances.Settings.GetValue(SETTINGS_KEY, string.Empty);
                    if (!string.IsNullOrEmpty(json))
                    {
                        // A stored "null" string deserialises to null; the loop then throws, is
                        // logged, and the defaults below take over.
                        var argbDict = JsonConvert.DeserializeObject<Dictionary<string, int>>(json);
                        var loaded = new Dictionary<string, Color>(StringComparer.OrdinalIgnoreCase);
                        foreach (var kvp in argbDict)
                            loaded[kvp.Key] = Color.FromArgb(kvp.Value);
                        // The loaded map fully replaces the defaults, so a stored set lacking a
                        // prefix leaves that prefix without a colour.
                        _currentPrefixColors = loaded;
                    }
                }
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine("Error loading Comma Color settings: " + ex.Message);
            }

            // Falls back to defaults when no entry exists, the entry is empty, or parsing failed.
            if (_currentPrefixColors == null)
                _currentPrefixColors = CloneDictionary(_defaultPrefixColors);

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
                RhinoApp.WriteLine("Error loading Canvas/Panel settings: " + ex.Message);
            }

            // Guarantees all three colours are non-null after any load, including a failed one.
            _currentCanvasColor       ??= DefaultCanvasColor;
            _currentPanelColor        ??= DefaultPanelColor;
            _currentDefaultGroupColor ??= DefaultDefaultGroupColor;
        }
    }
}

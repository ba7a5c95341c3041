/*
 * Holds the built-in prefix-to-colour table and restores every colour setting to its default. The
 * default group colour is pushed into Grasshopper by trying several static members, first on the
 * skin type and then on the group type, by reflection. ResetToDefaults replaces the current
 * colours, saves them, reapplies canvas and panel colours and recolours groups, then notifies
 * listeners.
 */
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Newtonsoft.Json;
using Rhino;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Comma.GH.ColorGroups.ColorGroups
{
    public static partial class GlobalColorOperations
    {
        /// <summary>
        /// Keys are compared ignoring case. Groups are matched to a key by the nickname's text up
        /// to its first underscore, so "s_anything" picks "s_settings". Every entry has an alpha of
        /// 150 out of 255.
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
        /// Exposed as a read-only view. ResetToDefaults copies it rather than sharing it.
        /// </summary>
        public static IReadOnlyDictionary<string, Color> DefaultPrefixColors => _defaultPrefixColors;

        /// <summary>
        /// Tries to push the Default Group Color into Grasshopper via reflection
        /// across multiple known static field/property paths.
        /// </summary>
        private static void SetGrasshopperDefaultGroupColor(Color color)
        {
            // Stage one looks for a writable public static Color property on GH_Skin. The method
            // returns at the first success, so the group-type stage below is skipped.
            Type skinType = typeof(Grasshopper.GUI.Canvas.GH_Skin);
            string[] skinPropertyNames = { "group_back", "group_fill", "group_colour", "GroupBack", "GroupColour" };
            foreach (string propName in skinPropertyNames)
            {
                try
                {
                    var prop = skinType.GetProperty(propName,
                        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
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
            // Stage two tries a field and then a property for each name, stopping at the first
            // write. Exceptions are swallowed so that a failing candidate moves on to the next. If
            // no candidate fits, nothing changes.
            foreach (string fieldName in groupFieldNames)
            {
                try
                {
                    var staticFlags = System.Reflection.BindingFlags.Static |
                                      System.Reflection.BindingFlags.Public  |
                                      System.Reflection.BindingFlags.NonPublic;
                    var field = groupType.GetField(fieldName, staticFlags);
                    if (field?.FieldType == typeof(Color)) { field.SetValue(null, color); break; }
                    var prop = groupType.GetProperty(fieldName, staticFlags);
                    if (prop != null && prop.CanWrite && prop.PropertyType == typeof(Color))
                    { prop.SetValue(null, color); break; }
                }
                catch { }
            }
        }

        /// <summary>Raised after the prefix colors are set or all colors are reset.</summary>
        public static event Action ColorsChanged;

        /// <summary>Restores all colors to their factory defaults and re-applies them live.</summary>
        public static void ResetToDefaults()
        {
            // The table is cloned so that later edits to the current colours cannot alter the
            // defaults.
            _currentPrefixColors       = CloneDictionary(_defaultPrefixColors);
            _currentCanvasColor        = DefaultCanvasColor;
            _currentPanelColor         = DefaultPanelColor;
            _currentDefaultGroupColor  = DefaultDefaultGroupColor;
            // The values are saved before they are applied and before groups are recoloured.
            // ColorsChanged is raised last, so listeners see the reset values.
            SaveSettings();
            ApplyCanvasAndPanelColors();
            ColorGroupsManager.RunOnce();
            ColorsChanged?.Invoke();
        }
    }
}

/*
 * Exposes the plugin's embedded PNG images as bitmaps, looked up by manifest name under the
 * Comma.GH.ColorGroups.Resources prefix.
 */
using System.Reflection;
using System.Drawing;

namespace Comma.GH.ColorGroups.Properties
{
    internal static partial class Resources
    {
        private static Bitmap Load(string filename)
        {
            var stream = Assembly.GetExecutingAssembly()
                .GetManifestResourceStream("Comma.GH.ColorGroups.Resources." + filename);
            // A name that matches no embedded resource yields null instead of throwing.
            if (stream == null) return null;
            return new Bitmap(stream);
        }

        /// <summary>
        /// Each property access loads and decodes a new Bitmap, so callers own the result and can
        /// dispose it without affecting other users.
        /// </summary>
        internal static Bitmap clearSelectedInput    => Load("clearSelectedInput.png");
        internal static Bitmap Comma_ColorGroup      => Load("Comma.ColorGroup.png");
        internal static Bitmap Comma_FixParam        => Load("Comma.FixParam.png");
        internal static Bitmap Comma_FixWire         => Load("Comma.FixWire.png");
        internal static Bitmap Comma_Settings        => Load("Comma.Settings.png");
        internal static Bitmap Default               => Load("Default.png");
        internal static Bitmap Faint                 => Load("Faint.png");
        internal static Bitmap Hidden                => Load("Hidden.png");
        internal static Bitmap internaliseSelectedInputs => Load("internaliseSelectedInputs.png");
        internal static Bitmap scribble              => Load("scribble.png");
    }
}

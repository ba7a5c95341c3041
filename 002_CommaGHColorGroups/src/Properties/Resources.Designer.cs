#pragma warning disable CS1591

namespace Comma.GH.ColorGroups.Properties {
    internal static class Resources {
        private static System.Drawing.Bitmap Load(string filename)
        {
            var asm = System.Reflection.Assembly.GetExecutingAssembly();
            var stream = asm.GetManifestResourceStream("Comma.GH.ColorGroups.Resources." + filename);
            return stream is null ? null : new System.Drawing.Bitmap(stream);
        }

        internal static System.Drawing.Bitmap autoReference => Load("autoReference.png");

        internal static System.Drawing.Bitmap clearSelectedInput => Load("clearSelectedInput.png");

        internal static System.Drawing.Bitmap Comma_ColorGroup => Load("Comma.ColorGroup.png");

        internal static System.Drawing.Bitmap Comma_FixParam => Load("Comma.FixParam.png");

        internal static System.Drawing.Bitmap Comma_FixWire => Load("Comma.FixWire.png");

        internal static System.Drawing.Bitmap Comma_Settings => Load("Comma.Settings.png");

        internal static System.Drawing.Bitmap internaliseSelectedInputs => Load("internaliseSelectedInputs.png");

        internal static System.Drawing.Bitmap scribble => Load("scribble.png");
    }
}

#pragma warning restore CS1591

/*
 * Describes the plugin assembly to Grasshopper: its display name, description, identifier, author
 * details and a version read from the compiled assembly.
 */
using System;
using System.Drawing;

namespace Comma.GH.ColorGroups
{
    public partial class Comma_GH_ColorGroupsInfo : Grasshopper.Kernel.GH_AssemblyInfo
    {
        public override string Name => "Comma_GH_ScriptOrganizer";
        public override Bitmap Icon => null;
        public override string Description => "Keeps your canvas clean automatically — new params always show nicknames in icon mode, groups are colored by name prefix, and cross-group wires are fainted without any manual steps.";
        public override Guid Id => new Guid("7c10d56c-539c-4f3a-b092-351f70997ee2");
        public override string AuthorName => "Jane Example";
        public override string AuthorContact => "jane@mail.example";

        /// <summary>
        /// The version is read from the built assembly, so it follows whatever version the build
        /// stamps on it.
        /// </summary>
        public override string AssemblyVersion
            => GetType().Assembly.GetName().Version.ToString();
    }
}

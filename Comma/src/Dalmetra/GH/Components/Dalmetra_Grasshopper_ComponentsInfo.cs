using Grasshopper.Kernel;
using System;
using System.Drawing;
using Comma.Core;

namespace Dalmetra.GH.Components
{
    /// <summary>
    /// Registers this assembly with Grasshopper, which reads these overrides when the plugin loads.
    /// </summary>
    public class Dalmetra_Grasshopper_ComponentsInfo : GH_AssemblyInfo
    {
        #region Public Properties
        /// <summary>
        /// Gets the name of the gh file
        /// </summary>
        public override string Name
        {
            get { return "Dalmetra_GH_Comp"; }
        }

        /// <summary>
        /// Gets logo of gh file
        /// </summary>
        public override Bitmap Icon
        {
            get { return SharedResources.Logo24x24; }
        }

        /// <summary>
        /// Gets the description of gh
        /// </summary>
        public override string Description
        {
            get { return "Custom Grasshopper components Dalmetra's way"; }
        }

        /// <summary>
        /// Gets the GUID of the file
        /// </summary>
        public override Guid Id
        {
            // Keep this GUID fixed. Grasshopper identifies the assembly by it, so changing it
            // makes the assembly look like a different plugin.
            get { return new Guid("0f70213d-2121-46c8-9f99-3693b74b47d2"); }
        }

        /// <summary>
        /// Gets the author name
        /// </summary>
        public override string AuthorName
        {
            get { return "Dalmetra"; }
        }

        /// <summary>
        /// Gets author contact information
        /// </summary>
        public override string AuthorContact
        {
            get { return "contact@studio.example"; }
        }

        /// <summary>
        /// Gets the version of the gh
        /// </summary>
        public override string AssemblyVersion
        {
            // Taken from the compiled assembly, so it follows the build version instead of a
            // hard-coded string.
            get { return GetType().Assembly.GetName().Version.ToString(); }
        }
        #endregion Public Properties
    }
}

/*
 * Same as the X variant, except that GetKey returns the point's Z coordinate.
 */
using System;
using System.Drawing;
using Rhino.Geometry;
using Comma.GH.Components.Properties;

namespace Comma.GH.Components.Datas
{
    /// <summary>
    /// SortZComponent
    /// ----------------------------------------------------------------------
    /// Sorts geometries by Z coordinate.
    /// </summary>
    public class SortZComponent : SortByAxisComponent
    {
        public SortZComponent()
            : base("Sort Z", "SortZ", "Sort geometries by Z coordinate")
        { }

        protected override double GetKey(Point3d pt)
        {
            return pt.Z;
        }

        /// <summary>
        /// Differs from the X and Y variants only in its last digit, and must stay fixed.
        /// </summary>
        public override Guid ComponentGuid => 
            new Guid("6B4D1A3A-7E73-4C9F-8D6D-6E0B6A3A0003");
        protected override Bitmap Icon => Resources.Comma_Data_SortZ;

    }
}

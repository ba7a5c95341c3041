/*
 * Same as the X variant, except that GetKey returns the point's Y coordinate.
 */
using System;
using System.Drawing;
using Rhino.Geometry;
using Comma.GH.Components.Properties;

namespace Comma.GH.Components.Datas
{
    /// <summary>
    /// SortYComponent
    /// ----------------------------------------------------------------------
    /// Sorts geometries by Y coordinate.
    /// </summary>
    public class SortYComponent : SortByAxisComponent
    {
        public SortYComponent() 
            : base("Sort Y", "SortY", "Sort geometries by Y coordinate")
        { }

        protected override double GetKey(Point3d pt)
        {
            return pt.Y;
        }

        /// <summary>
        /// Differs from the X and Z variants only in its last digit, and must stay fixed.
        /// </summary>
        public override Guid ComponentGuid => 
            new Guid("6B4D1A3A-7E73-4C9F-8D6D-6E0B6A3A0002");
        protected override Bitmap Icon => Resources.Comma_Data_SortY;

    }
}

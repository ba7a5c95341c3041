/*
 * Supplies a point's X coordinate through the GetKey override of SortByAxisComponent, adding only
 * its own name, identifier and icon.
 */
using System;
using System.Drawing;
using Rhino.Geometry;
using Comma.GH.Components.Properties;

namespace Comma.GH.Components.Datas
{
    /// <summary>
    /// SortXComponent
    /// ----------------------------------------------------------------------
    /// Sorts geometries by X coordinate.
    /// </summary>
    public class SortXComponent : SortByAxisComponent
    {
        public SortXComponent()
            : base("Sort X", "SortX", "Sort geometries by X coordinate")
        { }

        protected override double GetKey(Point3d pt)
        {
            return pt.X;
        }

        /// <summary>
        /// Differs from the Y and Z variants only in its last digit, and must stay fixed.
        /// </summary>
        public override Guid ComponentGuid =>
            new Guid("6B4D1A3A-7E73-4C9F-8D6D-6E0B6A3A0001");

        protected override Bitmap Icon => Resources.Comma_Data_SortX;
    }
}

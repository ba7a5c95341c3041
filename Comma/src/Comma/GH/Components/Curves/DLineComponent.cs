/*
 * Configures LineComponentBase for a line defined by start point, tangent and length: it passes
 * the display names and a mode string to the base, supplies the icon, enables the direction input
 * and sets the world X axis as its default.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino.Geometry;
using GH_IO.Serialization;
using Grasshopper.Kernel.Parameters;

namespace Comma.GH.Components.Curves
{
    public class DLineComponent : LineComponentBase
    {
        public DLineComponent()
            : base("DLine", "LnD", "Create a line segment defined by start point, tangent and length, optionally reversed or both sides", "Comma", "Curve", "DLineModeValue")
        {
        }

        protected override Bitmap IconResource => Properties.Resources.Comma_Grasshopper_Components_Curve_DLine;

        protected override bool HasDirectionInput => true;

        protected override Vector3d DefaultDirection => Vector3d.XAxis;

        public override Guid ComponentGuid => new Guid("FDC795E9-E43A-4D57-82E6-2B98111A645B");
    }
}

// Stand-in for RhinoCommon's display: the draw calls the preview components make, recorded with their arguments,
// and the viewport camera they read.
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.Geometry;

namespace Rhino.Display
{
    public partial class DisplayPipeline
    {
        public void DrawPolyline(IEnumerable<Point3d> polyline, Color color, int thickness) => Record("DrawPolyline", polyline.ToArray(), color, thickness);
        public void DrawArrowHead(Point3d tip, Vector3d direction, Color color, double screenSize, double worldSize) =>
            Record("DrawArrowHead", tip, direction, color, screenSize, worldSize);
        public void DrawDot(Point3d point, string text, Color dotColor, Color textColor) => Record("DrawDot", point, text, dotColor, textColor);
        public void DrawArrow(Line line, Color color) => Record("DrawArrow", line, color);
    }

    public partial class RhinoViewport
    {
        public Point3d CameraLocation { get; set; } = new Point3d(0, 0, 100);
        public Point3d CameraTarget { get; set; } = Point3d.Origin;
    }
}

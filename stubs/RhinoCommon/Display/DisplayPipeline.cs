// Stand-in for RhinoCommon: the display pipeline and viewport. Nothing is rendered: the pipeline records what it is
// asked to draw (kind, points, direction, text, colours), so a preview pass can be read back.
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.Geometry;

namespace Rhino.Display
{
    public class RhinoViewport
    {
        public Point3d CameraLocation { get; set; } = new Point3d(0, 0, 100);
        public Point3d CameraTarget { get; set; } = Point3d.Origin;
    }

    public partial class DisplayPipeline
    {
        /// <summary>One recorded draw call.</summary>
        public sealed class DrawnItem
        {
            public string Kind;
            public Point3d[] Points;
            public Vector3d Direction;
            public string Text;
            public Color Color, TextColor;
            public double Size;
        }

        public DisplayPipeline(RhinoViewport viewport) { Viewport = viewport; }
        public RhinoViewport Viewport { get; }
        public List<DrawnItem> Drawn { get; } = new List<DrawnItem>();

        public void DrawPolyline(IEnumerable<Point3d> polyline, Color color, int thickness) =>
            Drawn.Add(new DrawnItem { Kind = "Polyline", Points = polyline.ToArray(), Color = color, Size = thickness });
        public void DrawArrowHead(Point3d tip, Vector3d direction, Color color, double screenSize, double worldSize) =>
            Drawn.Add(new DrawnItem { Kind = "ArrowHead", Points = new[] { tip }, Direction = direction, Color = color, Size = screenSize });
        public void DrawDot(Point3d point, string text, Color dotColor, Color textColor) =>
            Drawn.Add(new DrawnItem { Kind = "Dot", Points = new[] { point }, Text = text, Color = dotColor, TextColor = textColor });
        public void DrawArrow(Line line, Color color) =>
            Drawn.Add(new DrawnItem { Kind = "Arrow", Points = new[] { line.From, line.To }, Direction = line.Direction, Color = color });
    }
}

// Stand-in for RhinoCommon: 2d points and rectangles on a plane.
namespace Rhino.Geometry
{
    public partial struct Point2d
    {
        public Point2d(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    public partial struct Rectangle3d
    {
        public Rectangle3d(Plane plane, Interval xSize, Interval ySize) { Plane = plane; X = xSize; Y = ySize; }
        public Plane Plane { get; set; }
        public Interval X { get; set; }
        public Interval Y { get; set; }
        public double Width => System.Math.Abs(X.Length);
        public double Height => System.Math.Abs(Y.Length);
        public bool IsValid => Plane.IsValid && X.IsValid && Y.IsValid;
        /// <summary>Corners counter-clockwise from (X.T0, Y.T0).</summary>
        public Point3d Corner(int index) =>
            Plane.PointAt(index == 0 || index == 3 ? X.T0 : X.T1, index < 2 ? Y.T0 : Y.T1);
        public PolylineCurve ToNurbsCurve() => new PolylineCurve(new[] { Corner(0), Corner(1), Corner(2), Corner(3), Corner(0) });
    }
}

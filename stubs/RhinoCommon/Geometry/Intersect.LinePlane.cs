// Stand-in for RhinoCommon: the line/plane intersection (the line taken as infinite).
using System;

namespace Rhino.Geometry.Intersect
{
    public static partial class Intersection
    {
        public static bool LinePlane(Line line, Plane plane, out double lineParameter)
        {
            lineParameter = RhinoMath.UnsetValue;
            double d = line.Direction * plane.ZAxis;
            if (!line.IsValid || !plane.IsValid || Math.Abs(d) <= RhinoMath.ZeroTolerance * line.Length) return false;
            lineParameter = (plane.Origin - line.From) * plane.ZAxis / d;
            return true;
        }
    }
}

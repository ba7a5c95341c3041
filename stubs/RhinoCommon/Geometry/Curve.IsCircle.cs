// Stand-in for RhinoCommon: whether a curve is a complete circle (Auto Reference sorts curves by it).
namespace Rhino.Geometry
{
    public abstract partial class Curve
    {
        public bool IsCircle() => IsCircle(RhinoMath.ZeroTolerance);
        public bool IsCircle(double tolerance) => TryGetCircle(out _, tolerance);
    }
}

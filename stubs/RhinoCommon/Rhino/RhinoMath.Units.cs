// Stand-in for RhinoCommon: scale between unit systems.
namespace Rhino
{
    public static partial class RhinoMath
    {
        public static double UnitScale(UnitSystem from, UnitSystem to) => Millimetres(from) / Millimetres(to);
        private static double Millimetres(UnitSystem u) => u switch
        {
            UnitSystem.Centimeters => 10.0, UnitSystem.Meters => 1000.0, UnitSystem.Inches => 25.4, UnitSystem.Feet => 304.8, _ => 1.0
        };
    }
}

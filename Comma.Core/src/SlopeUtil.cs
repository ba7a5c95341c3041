using System;
using Rhino;
using Rhino.Geometry;

namespace Comma.Core
{
    /// <summary>
    /// Utility class for parsing and applying slope to vectors.
    /// </summary>
    public static class SlopeUtil
    {
        private enum SlopeFormat { None, Percentage, Fraction, Angle }

        private static SlopeFormat TryParse(string slopeInput, out double value)
        {
            value = 0.0;
            // Blank input or "0" means no slope, and callers then get Vector3d.Zero or 0 radians.
            if (string.IsNullOrWhiteSpace(slopeInput) || slopeInput == "0")
                return SlopeFormat.None;

            // Text that does not read as a number, such as "abc%", falls through like a fraction
            // that does not parse; numbers use the current culture's format.
            if (slopeInput.Contains("%") && double.TryParse(slopeInput.Replace("%", "").Trim(), out value))
            {
                value /= 100.0;
                return SlopeFormat.Percentage;
            }

            if (slopeInput.Contains("/"))
            {
                var parts = slopeInput.Split('/');
                if (parts.Length == 2
                    && double.TryParse(parts[0], out double num)
                    && double.TryParse(parts[1], out double denom))
                {
                    // A zero denominator gives infinity or NaN rather than an error.
                    value = num / denom;
                    return SlopeFormat.Fraction;
                }
            }

            // Only the lowercase word "degrees" or the degree sign is recognised; any other input,
            // or an angle that does not read as a number, gives None.
            if ((slopeInput.Contains("degrees") || slopeInput.Contains("°"))
                && double.TryParse(slopeInput.Replace("degrees", "").Replace("°", "").Trim(), out value))
            {
                return SlopeFormat.Angle;
            }

            return SlopeFormat.None;
        }

        public static Vector3d ParseSlope(string slopeInput, Vector3d vertical, Vector3d direction)
        {
            switch (TryParse(slopeInput, out double value))
            {
                case SlopeFormat.Percentage:
                case SlopeFormat.Fraction:
                    // Percentage and fraction give a vertical offset scaled by the ratio: "5%"
                    // gives 0.05 times vertical.
                    return vertical * value;

                case SlopeFormat.Angle:
                    // The angle is doubled before rotating, so 45 degrees turns the direction by
                    // 90 degrees; ApplySlopeToDirection adds the result to the unit direction,
                    // which bisects the two, so the line rises by the angle asked for.
                    double angle = RhinoMath.ToRadians(value) * 2.0;
                    Vector3d rotationAxis = Vector3d.CrossProduct(direction, vertical);
                    // When direction and vertical are parallel there is no rotation axis, so
                    // direction comes back unchanged.
                    if (rotationAxis.IsZero)
                        return direction;

                    rotationAxis.Unitize();
                    direction.Rotate(angle, rotationAxis);
                    return direction;
            }

            return Vector3d.Zero;
        }

        public static Vector3d ApplySlopeToDirection(Vector3d direction, Vector3d slope)
            => slope.IsZero ? direction : direction + slope;

        public static double ToAngleRadians(string slopeInput)
        {
            switch (TryParse(slopeInput, out double value))
            {
                case SlopeFormat.Percentage:
                case SlopeFormat.Fraction:
                    return Math.Atan(value);
                case SlopeFormat.Angle:
                    return RhinoMath.ToRadians(value);
            }
            return 0.0;
        }
    }
}

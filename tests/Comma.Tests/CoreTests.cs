/*
 * Unit tests for the Comma.Core helpers: parsing slope text and converting it to angles and
 * directions, reading, rotating and interpolating quaternions, splitting a bar into lapped pieces,
 * and choosing an anchor point for Grasshopper geometry wrappers. Each test calls a static helper
 * directly and compares numbers to a fixed precision.
 */
using System;
using System.Linq;
using Comma.Core;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Xunit;

namespace Comma.Tests
{
    public class CoreTests
    {
        /// <summary>
        /// With Z as up and X as east, a slope reads as a rise along Z per unit run.
        /// </summary>
        static readonly Vector3d Up = Vector3d.ZAxis, East = Vector3d.XAxis;

        [Theory]
        [InlineData("5%", 0, 0, 0.05)]
        [InlineData("1/20", 0, 0, 0.05)]
        [InlineData("45 degrees", 0, 0, 1)]
        [InlineData("45°", 0, 0, 1)]
        [InlineData("", 0, 0, 0)]
        [InlineData("0", 0, 0, 0)]
        [InlineData("steep", 0, 0, 0)]
        [InlineData("abc%", 0, 0, 0)]
        [InlineData("abc°", 0, 0, 0)]
        public void SlopeUtil_ParseSlope_ReadsEachFormat(string text, double x, double y, double z)
        {
            // "5%" and "1/20" both give a rise of 0.05, and 45 degrees gives tan 45° = 1. Empty,
            // zero or unreadable text gives the zero vector.
            var v = SlopeUtil.ParseSlope(text, Up, East);
            Assert.Equal(x, v.X, 9); Assert.Equal(y, v.Y, 9); Assert.Equal(z, v.Z, 9);
        }

        [Fact]
        public void SlopeUtil_AngleAndDirection()
        {
            // The angle is the arctangent of the rise: atan 0.05 for 5%, and π/4 for 45°.
            Assert.Equal(Math.Atan(0.05), SlopeUtil.ToAngleRadians("5%"), 12);
            Assert.Equal(Math.PI / 4, SlopeUtil.ToAngleRadians("45°"), 12);
            Assert.Equal(0, SlopeUtil.ToAngleRadians("0"));
            // East plus the rise gives (1,0,0.05), and a zero slope leaves the direction
            // unchanged.
            Assert.Equal(new Vector3d(1, 0, 0.05), SlopeUtil.ApplySlopeToDirection(East, SlopeUtil.ParseSlope("5%", Up, East)));
            Assert.Equal(East, SlopeUtil.ApplySlopeToDirection(East, Vector3d.Zero));
        }

        [Fact]
        public void QuatUtil_ReadsRotationAndSlerpsHalfWay()
        {
            // The rotation's centre (5,5,5) does not affect the quaternion. Identity is written
            // (0,0,0,1), so D holds the scalar part. For a quarter turn about Z, both D and C are
            // √0.5.
            var q = QuatUtil.FromRotationTransform(Transform.Rotation(Math.PI / 2, Up, new Point3d(5, 5, 5)));
            Assert.Equal(Math.Sqrt(0.5), q.D, 9);
            Assert.Equal(Math.Sqrt(0.5), q.C, 9);
            var turned = QuatUtil.Rotate(q, East);
            // East turned a quarter about Z points along Y.
            Assert.Equal(1, turned.Y, 9);

            // Halfway between identity and the quarter turn is 45°, taking East to (√0.5, √0.5,
            // 0).
            var half = QuatUtil.Slerp(new Quaternion(0, 0, 0, 1), q, 0.5);
            var v = QuatUtil.Rotate(half, East);
            Assert.Equal(Math.Sqrt(0.5), v.X, 9);
            Assert.Equal(Math.Sqrt(0.5), v.Y, 9);
            // A zero quaternion normalizes to the identity.
            Assert.Equal(new Quaternion(0, 0, 0, 1), QuatUtil.Normalize(new Quaternion(0, 0, 0, 0)));
        }

        [Fact]
        public void RebarSpliceUtil_SplicesWithLaps()
        {
            // A 30-long bar yields the pieces 0–12, 10–22 and 20–30. Each piece starts 10 after
            // the previous one, so neighbours overlap by 2, and the last piece is cut at the bar's
            // end.
            var bars = RebarSpliceUtil.SpliceBar(new LineCurve(Point3d.Origin, new Point3d(30, 0, 0)), 12, 12, 2, 10);
            var spans = bars.Select(b => (b.PointAtStart.X, b.PointAtEnd.X)).ToArray();
            Assert.Equal(new[] { (0.0, 12.0), (10.0, 22.0), (20.0, 30.0) }, spans.Select(s => (Math.Round(s.Item1, 9), Math.Round(s.Item2, 9))));
            // A zero-length curve yields no pieces.
            Assert.Empty(RebarSpliceUtil.SpliceBar(new LineCurve(Point3d.Origin, Point3d.Origin), 12, 12, 2, 10));
        }

        [Fact]
        public void GeometryAnchor_PicksOneAnchorPerKind()
        {
            Assert.True(GeometryAnchor.TryGetAnchorPoint(new GH_Point(new Point3d(1, 2, 3)), out var p));
            Assert.Equal(new Point3d(1, 2, 3), p);

            // an L-shaped polyline: its length midpoint is not its parameter midpoint
            var l = new PolylineCurve(new[] { new Point3d(0, 0, 0), new Point3d(3, 0, 0), new Point3d(3, 1, 0) });
            Assert.True(GeometryAnchor.TryGetAnchorPoint(new GH_Curve(l), out p));
            // The L is 4 long in total, so its length midpoint is (2,0,0). Its parameter midpoint
            // would be the corner (3,0,0).
            Assert.True(p.DistanceTo(new Point3d(2, 0, 0)) < 1e-6);

            var box = Brep.CreateFromBox(new BoundingBox(0, 0, 0, 2, 4, 6));
            Assert.True(GeometryAnchor.TryGetAnchorPoint(new GH_Brep(box), out p));
            // A 2×4×6 box has its anchor at the centre, (1,2,3).
            Assert.True(p.DistanceTo(new Point3d(1, 2, 3)) < 1e-9);

            // An unset point and a null value both give false.
            Assert.False(GeometryAnchor.TryGetAnchorPoint(new GH_Point(Point3d.Unset), out p));
            Assert.False(GeometryAnchor.TryGetAnchorPoint(null, out p));
        }
    }
}

using System;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Xunit;

namespace Comma.Tests
{
    public class CurveEditingTests
    {
        static Point3d P(double x, double y) => new Point3d(x, y, 0);
        static PolylineCurve Poly(params double[] xy) => new PolylineCurve(Enumerable.Range(0, xy.Length / 2).Select(i => P(xy[2 * i], xy[2 * i + 1])));
        /// <summary>Line (0,10)-(10,0), quarter arc about (10,10) to (20,10), line to (30,20): two corners.</summary>
        static PolyCurve LineArcLine()
        {
            var pc = new PolyCurve();
            pc.Append(new LineCurve(P(0, 10), P(10, 0)));
            pc.Append(new ArcCurve(new Arc(P(10, 0), P(10 + 10 * Math.Sqrt(0.5), 10 - 10 * Math.Sqrt(0.5)), P(20, 10))));
            pc.Append(new LineCurve(P(20, 10), P(30, 20)));
            return pc;
        }
        static double[] Joints(Curve c) => c.DuplicateSegments().Skip(1).Select(s => s.Domain.T0).ToArray();
        static bool Near(Point3d a, Point3d b) => a.DistanceTo(b) < 1e-4;
        static bool HasSegment(Curve c, Point3d a, Point3d b) => c.DuplicateSegments().Any(s => Near(s.PointAtStart, a) && Near(s.PointAtEnd, b));
        static object[] Goo(params object[] v) => v;

        [Fact]
        public void ChamferPlus_CutsEachCornerOnPolylinesAndLineArcCurves()
        {
            var arcCurve = LineArcLine();
            var c = Host.Component("Chamfer Curve Plus", out _)
                .SetTree(0, Host.Tree(Goo(Poly(0, 0, 10, 0, 10, 10, 20, 10)), Goo(arcCurve)))
                .SetTree(1, Host.Tree(Goo(1.0, 2.0, 7.0), Joints(arcCurve).Cast<object>().ToArray()))
                .Set(2, 2.0).Set(3, 3.0).Solve();
            var outs = c.Out<Curve>(0);
            // the polyline: 2 back along the incoming segment, 3 on along the outgoing one
            Assert.True(HasSegment(outs[0], P(8, 0), P(10, 3)) && HasSegment(outs[0], P(10, 8), P(13, 10)));
            Assert.Equal(30 - 10 + Math.Sqrt(13) * 2, outs[0].GetLength(), 6);
            // on the arc the distance is measured along it
            Assert.True(HasSegment(outs[1], P(10 - Math.Sqrt(2), Math.Sqrt(2)), P(10 + 10 * Math.Sin(0.3), 10 - 10 * Math.Cos(0.3))));
            Assert.True(HasSegment(outs[1], P(10 + 10 * Math.Cos(0.2), 10 - 10 * Math.Sin(0.2)), P(20 + 3 * Math.Sqrt(0.5), 10 + 3 * Math.Sqrt(0.5))));
            Assert.Equal(new[] { 1.0, 2.0 }.Concat(Joints(arcCurve)).Select(t => Math.Round(t, 6)), c.Out<double>(1).Select(t => Math.Round(t, 6)));
            Assert.Contains("Parameter 7 out of curve domain.", c.Messages(GH_RuntimeMessageLevel.Remark));
        }

        [Fact]
        public void FilletPlus_RoundsEachCornerWithItsRadius()
        {
            var arcCurve = LineArcLine();
            var c = Host.Component("Fillet Curve Plus", out _)
                .SetTree(0, Host.Tree(Goo(Poly(0, 0, 10, 0, 10, 10, 20, 10)), Goo(arcCurve), Goo(Poly(0, 0, 10, 0, 10, 10))))
                .SetTree(1, Host.Tree(Goo(1.0, 2.0), Joints(arcCurve).Cast<object>().ToArray(), Goo(1.0)))
                .SetTree(2, Host.Tree(Goo(2.0, 1.0), Goo(1.0), Goo(1.0, 2.0))).Solve();
            var outs = c.Out<Curve>(0);
            var arcs = outs[0].DuplicateSegments().OfType<ArcCurve>().Select(a => a.Arc).ToList();
            Assert.Equal(new[] { 2.0, 1.0 }, arcs.Select(a => Math.Round(a.Radius, 9)));
            Assert.True(Near(arcs[0].Center, P(8, 2)) && Near(arcs[1].Center, P(11, 9)));
            Assert.True(HasSegment(outs[0], P(0, 0), P(8, 0)) && Near(outs[0].PointAtEnd, P(20, 10)));
            // line to arc and arc to line: radius-1 arcs tangent to both neighbours
            var segs = outs[1].DuplicateSegments();
            Assert.Equal(2, segs.Count(s => s is ArcCurve a && Math.Abs(a.Radius - 1) < 1e-9));
            for (int i = 1; i < segs.Length; i++)
                Assert.True(segs[i - 1].TangentAtEnd.IsParallelTo(segs[i].TangentAtStart, 1e-4) == 1 && Near(segs[i - 1].PointAtEnd, segs[i].PointAtStart));
            // two radii for one parameter: the curve is passed through
            Assert.Equal(20, outs[2].GetLength(), 9);
            Assert.Contains("There should be an equal amount of parameters and radii, or a single radius.", c.Messages(GH_RuntimeMessageLevel.Error));
        }

        [Theory]
        [InlineData("Chamfer Curve Plus", "chamfer")]
        [InlineData("Fillet Curve Plus", "fillet")]
        public void ChamferAndFilletPlus_OverlapDropsOnlyTheLaterCut(string name, string word)
        {
            // corners at t 1, 2, 3 with 4 between the first two: cuts of 3 overlap there only
            var c = Host.Component(name, out _).Set(0, Poly(0, 0, 10, 0, 10, 4, 20, 4, 20, 14)).Set(1, 1.0, 2.0, 3.0).Set(2, 3.0).Solve();
            Assert.Equal(new[] { 1.0, 3.0 }, c.Out<double>(1));
            Assert.Equal(new[] { $"Overlapping {word} at parameter 2 was removed." }, c.Messages(GH_RuntimeMessageLevel.Remark));
            var crv = c.Out<Curve>(0)[0];
            crv.ClosestPoint(P(10, 4), out double t);
            Assert.True(Near(crv.PointAt(t), P(10, 4)));
        }
    }
}

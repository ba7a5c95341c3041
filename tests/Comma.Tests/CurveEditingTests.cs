/*
 * Drives the curve-editing Grasshopper components, looked up by name through Host. Inputs are set
 * by index as values or as trees of branches, the component is solved, and the tests check the
 * outputs, the badge Message and the runtime messages. Small helpers build the curves in the XY
 * plane, list the parameters at segment joints, and compare points and segments within 1e-4. The
 * cases cover Chamfer and Fillet Curve Plus with per-corner values and overlap removal, Divide
 * Curve Plus in every distribution and exclusion mode, Extend On Surface, and Convert Curve with
 * its menu mode kept through a save and reopen.
 */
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
            // The arc has its centre at (10,10) and radius 10. Each join meets its neighbouring
            // line at 45°: (1,-1) turning to (1,0), and (0,1) turning to (1,1).
            pc.Append(new ArcCurve(new Arc(P(10, 0), P(10 + 10 * Math.Sqrt(0.5), 10 - 10 * Math.Sqrt(0.5)), P(20, 10))));
            pc.Append(new LineCurve(P(20, 10), P(30, 20)));
            return pc;
        }
        /// <summary>
        /// Returns the start parameter of every segment after the first, which is the parameter of
        /// each corner.
        /// </summary>
        static double[] Joints(Curve c) => c.DuplicateSegments().Skip(1).Select(s => s.Domain.T0).ToArray();
        static bool Near(Point3d a, Point3d b) => a.DistanceTo(b) < 1e-4;
        /// <summary>
        /// Direction matters: the segment must run from a to b.
        /// </summary>
        static bool HasSegment(Curve c, Point3d a, Point3d b) => c.DuplicateSegments().Any(s => Near(s.PointAtStart, a) && Near(s.PointAtEnd, b));
        /// <summary>
        /// Packs its arguments as one branch of a tree.
        /// </summary>
        static object[] Goo(params object[] v) => v;
        /// <summary>
        /// The square closes at the origin, so its seam is also a corner.
        /// </summary>
        static PolylineCurve Square() => Poly(0, 0, 10, 0, 10, 10, 0, 10, 0, 0);

        [Fact]
        public void ChamferPlus_CutsEachCornerOnPolylinesAndLineArcCurves()
        {
            var arcCurve = LineArcLine();
            // Input 1 gives the corner parameters and input 2 the X distances per parameter, with
            // one Y of 3 for all. The polyline's domain is 0 to 3, so 7 lies outside it.
            var c = Host.Component("Chamfer Curve Plus", out _)
                .SetTree(0, Host.Tree(Goo(Poly(0, 0, 10, 0, 10, 10, 20, 10)), Goo(arcCurve), Goo(Square())))
                .SetTree(1, Host.Tree(Goo(1.0, 2.0, 7.0), Joints(arcCurve).Cast<object>().ToArray(), Goo(0.0)))
                .SetTree(2, Host.Tree(Goo(2.0, 1.0, 9.0), Goo(2.0), Goo(2.0))).Set(3, 3.0).Solve();
            var outs = c.Out<Curve>(0);
            // the polyline: X (one per corner) back along the incoming segment, Y (one for all) on along the outgoing one
            Assert.True(HasSegment(outs[0], P(8, 0), P(10, 3)) && HasSegment(outs[0], P(10, 9), P(13, 10)));
            // The length is 30 minus the cut-off legs (2+3 and 1+3), plus the chords √(2²+3²) and
            // √(1²+3²).
            Assert.Equal(30 - 9 + Math.Sqrt(13) + Math.Sqrt(10), outs[0].GetLength(), 6);
            // on the arc the distance is measured along it
            Assert.True(HasSegment(outs[1], P(10 - Math.Sqrt(2), Math.Sqrt(2)), P(10 + 10 * Math.Sin(0.3), 10 - 10 * Math.Cos(0.3))));
            Assert.True(HasSegment(outs[1], P(10 + 10 * Math.Cos(0.2), 10 - 10 * Math.Sin(0.2)), P(20 + 3 * Math.Sqrt(0.5), 10 + 3 * Math.Sqrt(0.5))));
            // The parameter output keeps every valid parameter and drops 7.
            Assert.Equal(new[] { 1.0, 2.0 }.Concat(Joints(arcCurve)).Append(0).Select(t => Math.Round(t, 6)), c.Out<double>(1).Select(t => Math.Round(t, 6)));
            Assert.Contains("Parameter 7 out of curve domain.", c.Messages(GH_RuntimeMessageLevel.Remark));
            // at the seam of a closed curve
            Assert.True(outs[2].IsClosed && HasSegment(outs[2], P(0, 2), P(3, 0)));
            // The length is 40 minus 2 and 3, plus the √13 chord.
            Assert.Equal(35 + Math.Sqrt(13), outs[2].GetLength(), 6);
        }

        [Fact]
        public void FilletPlus_RoundsEachCornerWithItsRadius()
        {
            var arcCurve = LineArcLine();
            // The third item has one parameter but two radii. The square's corner sits at its
            // seam, t = 0.
            var c = Host.Component("Fillet Curve Plus", out _)
                .SetTree(0, Host.Tree(Goo(Poly(0, 0, 10, 0, 10, 10, 20, 10)), Goo(arcCurve), Goo(Poly(0, 0, 10, 0, 10, 10)), Goo(Square())))
                .SetTree(1, Host.Tree(Goo(1.0, 2.0), Joints(arcCurve).Cast<object>().ToArray(), Goo(1.0), Goo(0.0)))
                .SetTree(2, Host.Tree(Goo(2.0, 1.0), Goo(1.0), Goo(1.0, 2.0), Goo(2.0))).Solve();
            var outs = c.Out<Curve>(0);
            var arcs = outs[0].DuplicateSegments().OfType<ArcCurve>().Select(a => a.Arc).ToList();
            Assert.Equal(new[] { 2.0, 1.0 }, arcs.Select(a => Math.Round(a.Radius, 9)));
            // The radius-2 fillet at (10,0), turning up, centres at (8,2). The radius-1 fillet at
            // (10,10), turning right, centres at (11,9).
            Assert.True(Near(arcs[0].Center, P(8, 2)) && Near(arcs[1].Center, P(11, 9)));
            Assert.True(HasSegment(outs[0], P(0, 0), P(8, 0)) && Near(outs[0].PointAtEnd, P(20, 10)));
            // line to arc and arc to line: radius-1 arcs tangent to both neighbours
            var segs = outs[1].DuplicateSegments();
            // Both corners get radius-1 arcs, and each segment meets the next at a shared point
            // with the same tangent.
            Assert.Equal(2, segs.Count(s => s is ArcCurve a && Math.Abs(a.Radius - 1) < 1e-9));
            for (int i = 1; i < segs.Length; i++)
                Assert.True(segs[i - 1].TangentAtEnd.IsParallelTo(segs[i].TangentAtStart, 1e-4) == 1 && Near(segs[i - 1].PointAtEnd, segs[i].PointAtStart));
            // two radii for one parameter: the curve is passed through
            Assert.Equal(20, outs[2].GetLength(), 9);
            Assert.Contains("There should be an equal amount of parameters and radii, or a single radius.", c.Messages(GH_RuntimeMessageLevel.Error));
            // at the seam of a closed curve
            Assert.True(outs[3].IsClosed && outs[3].DuplicateSegments().OfType<ArcCurve>().Single().Arc.Center.DistanceTo(P(2, 2)) < 1e-4);
            // Each leg loses 2, and a quarter circle of radius 2 adds π, giving 40 − 4 + π.
            Assert.Equal(36 + Math.PI, outs[3].GetLength(), 6);
            // a fillet too large for its corner is left out, and the overlap check still drops the later of the others
            var f = Host.Component("Fillet Curve Plus", out _).Set(0, Poly(0, 0, 10, 0, 10, 4, 20, 4, 20, 14)).Set(1, 1.0, 2.0, 3.0).Set(2, 20.0, 3.0, 8.0).Solve();
            Assert.Equal(new[] { 2.0 }, f.Out<double>(1));
            Assert.Equal(new[] { "Fillet failed at parameter 1.", "Overlapping fillet at parameter 3 was removed." }, f.Messages(GH_RuntimeMessageLevel.Remark));
            Assert.True(Near(Assert.Single(f.Out<Curve>(0)[0].DuplicateSegments().OfType<ArcCurve>()).Arc.Center, P(13, 1)));
        }

        [Theory]
        [InlineData("Chamfer Curve Plus", "chamfer")]
        [InlineData("Fillet Curve Plus", "fillet")]
        public void ChamferAndFilletPlus_OverlapDropsOnlyTheLaterCut(string name, string word)
        {
            // corners at t 1, 2, 3 with 4 between the first two: cuts of 3 overlap there only (Chamfer's Y copies X);
            // t 0, the open curve's start, has no corner, and its failed cut leaves the others' parameters in place
            var c = Host.Component(name, out _).Set(0, Poly(0, 0, 10, 0, 10, 4, 20, 4, 20, 14)).Set(1, 0.0, 1.0, 2.0, 3.0).Set(2, 3.0).Solve();
            // Only the cuts at t = 1 and t = 3 are kept.
            Assert.Equal(new[] { 1.0, 3.0 }, c.Out<double>(1));
            Assert.Equal(new[] { $"{name.Split(' ')[0]} failed at parameter 0.", $"Overlapping {word} at parameter 2 was removed." }, c.Messages(GH_RuntimeMessageLevel.Remark));
            var crv = c.Out<Curve>(0)[0];
            // The corner at (10,4) remains on the result, because its cut was removed.
            crv.ClosestPoint(P(10, 4), out double t);
            Assert.True(Near(crv.PointAt(t), P(10, 4)));
        }
    
        /// <summary>A polyline and a line with a half circle, both 7500 long.</summary>
        static Curve[] DivideItems()
        {
            var mixed = new PolyCurve();
            // With r = 2000/π the half circle is πr = 2000 long, so 5500 + 2000 = 7500. The
            // polyline is 4000 + 3500 = 7500.
            double r = 2000 / Math.PI;
            mixed.Append(new LineCurve(P(0, 0), P(5500, 0)));
            mixed.Append(new ArcCurve(new Arc(P(5500, 0), P(5500 + r, r), P(5500, 2 * r))));
            return new Curve[] { Poly(0, 0, 4000, 0, 4000, 3500), mixed };
        }
        /// <summary>
        /// Converts parameters to lengths from the start, so the checks do not depend on how each
        /// curve is parameterized.
        /// </summary>
        static double[] Lengths(Curve c, System.Collections.Generic.IEnumerable<double> ts) => ts.Select(t => c.GetLength(new Interval(c.Domain.T0, t))).ToArray();
        static double[] Nums(string s) => s.Split(' ').Select(x => double.Parse(x, System.Globalization.CultureInfo.InvariantCulture)).ToArray();

        [Theory]
        [InlineData(0, "By number", "0 2500 5000 7500", null)]
        [InlineData(1, "By length", "0 1071.429 2142.857 3214.286 4285.714 5357.143 6428.571 7500", null)]
        [InlineData(2, "Flexible first", "0 500 1500 2500 3500 4500 5500 6500 7500", null)]
        [InlineData(3, "Flexible middle", "0 1000 2000 3000 4500 5500 6500 7500", null)]
        [InlineData(4, "Flexible last", "0 1000 2000 3000 4000 5000 6000 7000 7500", null)]
        [InlineData(5, "Flexible first and last", "0 250 1250 2250 3250 4250 5250 6250 7250 7500", null, "0 500 1500 2500 3500 4500 5500 6000")]
        [InlineData(6, "Exact spacings", "0 500 2500 4500 6500 7000", null)]
        public void DividePlus_EachDistribution(int mode, string badge, string polyline, string mixed, string line = null)
        {
            var items = DivideItems();
            // Input 1 is the mode and input 3 the count (3). Input 5 reads "500 3*2000 500" as
            // 500, 2000, 2000, 2000, 500, which total 7000. The flexible results step 1000. "By
            // length" cuts 7 equal parts of 1071.429. The 500 remainder goes first, joins the
            // fourth gap (1500), goes last, or is split 250 at each end. Exact spacings stop at
            // 7000, short of 7500.
            var c = Host.Component("Divide Curve Plus", out _).Set(0, items).Set(1, mode).Set(3, 3).Set(5, "500 3*2000 500").Solve();
            var ts = c.Out<double>(2);
            var expected = new[] { Nums(polyline), Nums(mixed ?? polyline) };
            // The parameters of both curves arrive in one list, the polyline's first.
            Assert.Equal(expected[0].Length + expected[1].Length, ts.Count);
            var got = Lengths(items[0], ts.Take(expected[0].Length)).Concat(Lengths(items[1], ts.Skip(expected[0].Length)));
            // Expected lengths are rounded to three decimals, so they are compared within 2e-3.
            Assert.Equal(expected.SelectMany(e => e), got, (a, b) => Math.Abs(a - b) < 2e-3);
            Assert.Equal(ts.Select((t, i) => (i < expected[0].Length ? items[0] : items[1]).PointAt(t)), c.Out<Point3d>(0), (a, b) => a.DistanceTo(b) < 1e-6);
            Assert.Equal(ts.Count, c.Out<Vector3d>(1).Count);
            // The badge shows the name of the chosen mode.
            Assert.Equal(badge, c.Message);
            if (line == null) return;
            // a line that the length divides exactly keeps its last division
            var l = new LineCurve(P(0, 0), P(6000, 0));
            // Reuses the same component with a new curve.
            Assert.Equal(Nums(line), Lengths(l, c.Set(0, l).Solve().Out<double>(2)), (a, b) => Math.Abs(a - b) < 1e-6);
        }

        [Theory]
        [InlineData(0, "0 1 2 3 4")]
        [InlineData(1, "1 2 3 4")]
        [InlineData(2, "0 1 2 3")]
        [InlineData(3, "1 2 3")]
        [InlineData(4, "0 2 3 4")]
        [InlineData(5, "0 1 2 4")]
        [InlineData(6, "0 2 4")]
        public void DividePlus_ExcludeOptions(int exclude, string kept)
        {
            var items = DivideItems();
            // A count of 4 gives five points 1875 apart on each curve. The expected lists show the
            // modes: 1 and 2 drop the start or the end, 3 drops both, 4 and 5 drop index 1 or 3,
            // and 6 drops both of those.
            var c = Host.Component("Divide Curve Plus", out _).Set(0, items).Set(3, 4).Set(4, exclude).Solve();
            var ts = c.Out<double>(2);
            var idx = Nums(kept);
            Assert.Equal(idx.Concat(idx).Select(i => i * 1875), Lengths(items[0], ts.Take(idx.Length)).Concat(Lengths(items[1], ts.Skip(idx.Length))), (a, b) => Math.Abs(a - b) < 1e-6);
            // The tangent output equals the curve's tangent at each kept parameter.
            Assert.Equal(ts.Select((t, i) => (i < idx.Length ? items[0] : items[1]).TangentAt(t)), c.Out<Vector3d>(1));
        }

        [Theory]
        [InlineData(0, 0.0001, 3, "1", "Division length too small, operation aborted.")]
        [InlineData(0, 1000, -1, "1", "The division count must be at least 1.")]
        [InlineData(0, 1000, 0, "1", "The division count must be at least 1.")]
        [InlineData(6, 1000, 3, "2*x 5", "Invalid spacing values. Use format: \"115 15*200 115\"")]
        [InlineData(3, 4000, 3, "1", "Curve is too short to divide by this length.")]
        [InlineData(5, 7500, 3, "1", "Curve is too short to divide by this length.")]
        [InlineData(5, 8000, 3, "1", "Curve is too short to divide by this length.")]
        public void DividePlus_RefusesBadInput(int mode, double length, int count, string spacings, string error)
        {
            // All cases use the 7500-long mixed curve. Each yields exactly one error and no
            // points. Length 4000 is too long for flexible middle, and 7500 or 8000 is too long
            // for flexible first and last.
            var c = Host.Component("Divide Curve Plus", out _).Set(0, DivideItems()[1]).Set(1, mode).Set(2, length).Set(3, count).Set(5, spacings).Solve();
            Assert.Equal(new[] { error }, c.Messages(GH_RuntimeMessageLevel.Error));
            Assert.Empty(c.Out(0));
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        public void ExtendOnSurface_ExtendsTheChosenEndsToTheEdge(int curveEnd)
        {
            // Bit 1 asks for the start and bit 2 for the end, so 0 extends nothing and 3 extends
            // both.
            bool s = (curveEnd & 1) != 0, e = (curveEnd & 2) != 0;
            var mixed = new PolyCurve();
            mixed.Append(new LineCurve(P(20, 25), P(40, 25)));
            // The arc has its centre at (40,45) and radius 20.
            mixed.Append(new ArcCurve(new Arc(P(40, 25), P(40 + 20 * Math.Sqrt(0.5), 45 - 20 * Math.Sqrt(0.5)), P(60, 45))));
            // the first curve lies above the surface: it is passed through with a warning
            var c = Host.Component("Extend On Surface", out _)
                .Set(0, new LineCurve(new Point3d(10, 10, 5), new Point3d(20, 10, 5)), Poly(10, 10, 30, 10, 30, 30), mixed)
                .Set(1, new GH_Surface(new PlaneSurface(Plane.WorldXY, new Interval(0, 100), new Interval(0, 50))))
                .Set(2, curveEnd).Solve();
            var outs = c.Out<Curve>(0);
            Assert.True(Near(outs[0].PointAtStart, new Point3d(10, 10, 5)) && Near(outs[0].PointAtEnd, new Point3d(20, 10, 5)));
            // The polyline's start runs back along its first segment to x = 0, and its end runs up
            // to y = 50.
            Assert.True(Near(outs[1].PointAtStart, s ? P(0, 10) : P(10, 10)) && Near(outs[1].PointAtEnd, e ? P(30, 50) : P(30, 30)));
            // The arc meets y = 50 where x = 40 + √(20² − 5²).
            Assert.True(Near(outs[2].PointAtStart, s ? P(0, 25) : P(20, 25)) && Near(outs[2].PointAtEnd, e ? P(40 + Math.Sqrt(375), 50) : P(60, 45)));
            // The length is 20 of line, plus 20 more if the start was extended, plus a radius-20
            // arc through π/2 + asin(5/20).
            if (e) Assert.Equal(outs[2].GetLength(), 20 + (s ? 20 : 0) + 20 * (Math.PI / 2 + Math.Asin(0.25)), 6);
            Assert.Equal(curveEnd == 0 ? "Can't extend" : "Extended", c.Message);
            // Only the ends asked for raise a warning, and only for the curve above the surface.
            var warnings = new[] { s ? "Curve start is not on the surface." : null, e ? "Curve end is not on the surface." : null };
            Assert.Equal(warnings.Where(w => w != null), c.Messages(GH_RuntimeMessageLevel.Warning));
        }

        [Fact]
        public void Convert_LinesThenArcs_ModeKeptThroughSaveAndOpen()
        {
            // 31 points 3° apart on a radius-10 quarter circle.
            var dense = new PolylineCurve(Enumerable.Range(0, 31).Select(i => P(10 * Math.Cos(i * Math.PI / 60), 10 * Math.Sin(i * Math.PI / 60))));
            // the third item has no tolerance at all: the arc cannot be converted, the curve is passed on
            Func<GH_Document, GH_Component> setUp = d => (d.Objects.OfType<GH_Component>().FirstOrDefault() ?? d.Add("Convert Curve"))
                .Set(0, LineArcLine(), dense, LineArcLine()).Set(2, 45.0, 45.0, 0.0).Set(3, 0.01, 0.01, 0.0);
            // setUp takes the document's first component, or adds Convert Curve if there is none,
            // so the same call prepares both the new and the reopened document.
            var doc = new GH_Document();
            var c = setUp(doc).Solve();
            Assert.Equal("Lines", c.Message);
            var outs = c.Out<Curve>(0);
            // 0.01 from the radius-10 arc allows 90/18 degree chords; the 45 degree angle is looser
            var poly = Assert.IsType<PolylineCurve>(outs[0]);
            // For a sagitta of 0.01 on radius 10, each chord may span about 5.1°, so 90° needs 18
            // chords. With the two lines that makes 20 segments and 21 points.
            Assert.Equal(21, poly.PointCount);
            // Samples at every half parameter of the 20 segments must stay within 0.01 of the
            // source curve.
            Assert.All(Enumerable.Range(0, 40).Select(i => poly.PointAt(i * 0.5)), p => { LineArcLine().ClosestPoint(p, out double t); Assert.True(LineArcLine().PointAt(t).DistanceTo(p) <= 0.01); });
            // The dense polyline is already made of lines and comes back with its 31 points.
            Assert.Equal(31, Assert.IsType<PolylineCurve>(outs[1]).PointCount);
            Assert.IsType<PolyCurve>(outs[2]);
            Assert.Equal(new[] { "Conversion failed. Outputting simplified/original curve instead." }, c.Messages(GH_RuntimeMessageLevel.Warning));

            var menu = new ContextMenuStrip();
            c.AppendMenuItems(menu);
            // Switches the component to arc output through its context menu.
            menu.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "Arcs").PerformClick();
            string path = System.IO.Path.GetTempFileName();
            // Saves and reopens the document to check that the mode is kept.
            new GH_DocumentIO(doc).SaveQuiet(path);
            var io = new GH_DocumentIO();
            Assert.True(io.Open(path));
            // Both the live component and the reopened one produce arcs. The dense polyline
            // becomes one radius-10 quarter arc.
            foreach (var conv in new[] { c, setUp(io.Document).Solve() })
            {
                Assert.Equal("Arcs", conv.Message);
                outs = conv.Out<Curve>(0);
                Assert.Equal(new[] { "LineCurve", "ArcCurve", "LineCurve" }, outs[0].DuplicateSegments().Select(x => x.GetType().Name));
                var arc = Assert.IsType<ArcCurve>(Assert.IsType<PolyCurve>(outs[1]).SegmentCurve(0));
                Assert.Equal(10, arc.Radius, 9);
                Assert.Equal(Math.PI / 2, arc.AngleRadians, 9);
            }
        }
    }
}

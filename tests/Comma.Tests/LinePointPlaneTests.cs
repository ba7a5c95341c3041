using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Xunit;

namespace Comma.Tests
{
    public class LinePointPlaneTests
    {
        internal static void Click(GH_Component c, string text)
        {
            var menu = new ContextMenuStrip();
            c.AppendAdditionalMenuItems(menu);
            menu.Items.OfType<ToolStripMenuItem>().First(i => i.Text == text).PerformClick();
        }
        internal static void Near(Point3d expected, Point3d actual, double tol = 1e-6) =>
            Assert.True(expected.DistanceTo(actual) <= tol, $"expected {expected}, got {actual}");
        internal static void Near(Vector3d expected, Vector3d actual, double tol = 1e-6) => Near((Point3d)expected, (Point3d)actual, tol);
        static int In(GH_Component c, string nick) => c.Params.Input.FindIndex(p => p.NickName == nick);

        [Theory]
        [InlineData("XLine", "0", 1, 0, 0)]
        [InlineData("XLine", "2.5%", 1, 0, 0.025)]
        [InlineData("XLine", "30°", 0.8660254038, 0, 0.5)]
        [InlineData("YLine", "70 degrees", 0, 0.3420201433, 0.9396926208)]
        [InlineData("ZLine", "30°", 0, 0, 1)]
        [InlineData("DLine", "4/6", 0, 1, 0.6666666667)]
        public void Line_RunsAlongItsAxisWithTheSlope(string name, string slope, double x, double y, double z)
        {
            var c = Host.Component(name, out _).Set(0, new Point3d(1, 2, 3), Point3d.Origin);
            if (name == "DLine") c.Set(1, Vector3d.YAxis);
            c.Set(In(c, "S"), slope).Solve();
            var dir = new Vector3d(x, y, z); dir.Unitize();
            var lines = c.Out<Line>(0);
            Assert.Equal(2, lines.Count);
            Near(new Point3d(1, 2, 3), lines[0].From);
            Near(new Point3d(1, 2, 3) + dir * 1000, lines[0].To);
            Near((Point3d)(dir * 1000), lines[1].To);
        }

        [Fact]
        public void DLine_BothSides_KeptThroughWriteRead_ZeroLengthReported()
        {
            var c = Host.Component("DLine", out var doc).Set(1, new Vector3d(0, 2, 0)).Set(2, 1000.0, 0.0);
            Click(c, "BothSides");
            c.Solve();
            Assert.Equal("BothSides", c.Message);
            Near(new Point3d(0, -500, 0), c.Out<Line>(0)[0].From);
            Near(new Point3d(0, 500, 0), c.Out<Line>(0)[0].To);
            Assert.Contains("Length can not be 0", c.Messages(GH_RuntimeMessageLevel.Error));
            var path = Path.Combine(Path.GetTempPath(), "dline-" + Guid.NewGuid() + ".ghx");
            Assert.True(new GH_DocumentIO(doc).SaveQuiet(path));
            var io = new GH_DocumentIO();
            Assert.True(io.Open(path));
            File.Delete(path);
            var back = (GH_Component)io.Document.Objects.Single();
            Assert.Equal("BothSides", back.Message);
            back.Set(1, Vector3d.XAxis).Solve();
            Near(new Point3d(-500, 0, 0), back.Out<Line>(0)[0].From);
        }
    }
}

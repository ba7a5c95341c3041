using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Xunit;

namespace Comma.Tests
{
    public class DataTests
    {
        [Fact]
        public void PlugIn_Loads_WithTabSymbolAndIcon()
        {
            Assert.Equal("Dalmetra_GH_Comp", Host.Info.Name);
            Assert.NotNull(Host.Info.Icon);
            Assert.Equal('C', Instances.ComponentServer.GetCategorySymbol("Comma"));
            Assert.Equal(24, Instances.ComponentServer.GetCategoryIcon("Comma").Width);
            Assert.NotNull(Instances.ComponentServer.Find("Sort X"));
        }

        [Theory]
        [InlineData("Sort X", 0)]
        [InlineData("Sort Y", 1)]
        [InlineData("Sort Z", 2)]
        public void SortByAxis_SortsAnchorsAlongItsAxis(string name, int axis)
        {
            Point3d P(double k) => new Point3d(axis == 0 ? k : 0, axis == 1 ? k : 0, axis == 2 ? k : 0);
            var c = Host.Component(name, out _).Set(0, new GH_Point(P(3)), new GH_Curve(new LineCurve(P(0), P(2))), new GH_Point(Point3d.Unset), new GH_Point(P(-1))).Solve();
            Assert.Equal(new[] { 3, 1, 0 }, c.Out<int>(1));
            Assert.Equal(new[] { -1.0, 3.0 }, new[] { 0, 2 }.Select(i => ((Point3d)c.Out(0)[i])[axis]));
            Assert.Contains("Item #2 has no valid anchor point; skipped.", c.Messages(GH_RuntimeMessageLevel.Remark));
        }

        [Theory]
        [InlineData(0, "Hello world. Bye now")]
        [InlineData(1, "hello world. bye now")]
        [InlineData(2, "HELLO WORLD. BYE NOW")]
        [InlineData(3, "Hello World. Bye Now")]
        [InlineData(4, "HELLO wORLD. BYE NOW")]
        public void ChangeCase_AllFiveCases(int mode, string expected)
        {
            var c = Host.Component("Change Case", out _).Set(0, "hello World. bye now", "HeLLo").Set(1, mode).Solve();
            Assert.Equal(expected, c.Out<string>(0)[0]);
            Assert.Equal(2, c.Out(0).Count);
        }
    }
}

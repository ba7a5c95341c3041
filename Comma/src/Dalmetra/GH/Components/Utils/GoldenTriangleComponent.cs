/*
 * Builds an isosceles triangle on a plane. Its base spans an X interval, and its equal sides are
 * the base length times a ratio chosen by the mode. The mode is set from the context menu, shown
 * as the component message, and stored in the .gh file under its own key. Changing the mode
 * expires the solution so that SolveInstance rebuilds the triangle with the new ratio. The base
 * lies on the plane's X axis at Y = 0, and the apex sits above the midpoint of the base along the
 * plane's Y axis.
 */
using System;
using Grasshopper.Kernel;
using Rhino.Geometry;
using GH_IO.Serialization;
using Comma.Core;

namespace Dalmetra.GH.Components.Utils
{
    public class GoldenTriangleComponent : GH_Component
    {
        public GoldenTriangleComponent()
          : base("Golden Triangle", "GoldTri",
                 "Create a golden-ratio triangle on a plane from an X interval",
                 "Dalmetra", "Util")
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPlaneParameter("Plane", "P", "Triangle base plane", GH_ParamAccess.item, Plane.WorldXY);
            pManager.AddIntervalParameter("X Size", "X", "Dimensions of triangle in plane X direction.", GH_ParamAccess.item, new Interval(-1000, 1000));
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Triangle", "T", "Triangle as a closed polyline", GH_ParamAccess.item);
        }

        /// <summary>
        /// Each menu item is drawn with a check mark when its mode is the current one. Clicking an
        /// item routes through OnModeChanged.
        /// </summary>
        protected override void AppendAdditionalComponentMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);
            Menu_AppendItem(menu, "Golden Triangle (36°)", (s, e) => OnModeChanged(TriMode.GoldenTriangle), true, _mode == TriMode.GoldenTriangle);
            Menu_AppendItem(menu, "Golden Gnomon (108°)", (s, e) => OnModeChanged(TriMode.GoldenGnomon), true, _mode == TriMode.GoldenGnomon);
        }

        /// <summary>
        /// Picking the mode that is already set does nothing, which avoids a needless recompute.
        /// Otherwise the new mode is stored, the label is updated, and the solution is expired so
        /// the triangle is rebuilt.
        /// </summary>
        private void OnModeChanged(TriMode m)
        {
            if (_mode == m) return;
            _mode = m;
            SetMessage();
            ExpireSolution(true);
        }

        private void SetMessage()
        {
            Message = (_mode == TriMode.GoldenTriangle) ? "Golden Triangle" : "Golden Gnomon";
        }

        /// <summary>
        /// The mode is written as an int under ModeKey before the base data, so that Read can
        /// restore it when the file is opened.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetInt32(ModeKey, (int)_mode);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            int v = 0;
            // If the key is missing, v stays 0, so files without a stored mode load as
            // GoldenTriangle. SetMessage runs so the label matches the loaded mode.
            reader.TryGetInt32(ModeKey, ref v);
            _mode = (TriMode)v;
            SetMessage();
            return base.Read(reader);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Plane plane = Plane.WorldXY;
            Rhino.Geometry.Interval xInt = new Rhino.Geometry.Interval(-1000, 1000);
            double absTol = Rhino.RhinoDoc.ActiveDoc?.ModelAbsoluteTolerance ?? 0.01;

            if (!DA.GetData(0, ref plane)) return;
            if (!DA.GetData(1, ref xInt)) return;

            xInt.MakeIncreasing();
            // MakeIncreasing guarantees T0 ≤ T1, so p0 below is the left end of the base and p1
            // the right end.
            double b = Math.Abs(xInt.Length);
            if (b <= absTol)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "X Interval length must be greater than zero.");
                return;
            }

            // Golden-isoceles triangle where base = b, equal sides = a = φ·b (b/φ for the gnomon)
            // Height = sqrt(a^2 - (b/2)^2)
            // Phi minus 1 is also 1 divided by phi.
            const double rPhiInv = CommaConstant.PHI - 1;
            // Golden triangle: a = PHI·b, giving the 36° apex. Gnomon: a = (PHI − 1)·b = b/PHI,
            // giving the 108° apex. Example with b = 2000: the triangle has a ≈ 3236 and height ≈
            // 3078, and the gnomon has a ≈ 1236 and height ≈ 727.
            double legRatio = (_mode == TriMode.GoldenTriangle) ? CommaConstant.PHI : rPhiInv;
            double a = legRatio * b;
            double w = 0.5 * b;
            double heightSquared = a * a - w * w;
            // With either ratio, a is more than half of b (about 0.618·b against 0.5·b even for
            // the gnomon), so this error branch is reached only if the arithmetic breaks down.
            if (heightSquared <= 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid geometry.");
                return;
            }
            double height = Math.Sqrt(heightSquared);

            // Base endpoints spanning xInterval along the plane
            Point3d p0 = plane.Origin + plane.XAxis * xInt.T0;
            // The base points lie at the interval's X values measured from the plane origin, so
            // the triangle is centred in X only when the interval is symmetric.
            Point3d p1 = plane.Origin + plane.XAxis * xInt.T1;

            // Apex sits mid-way, offset by height along plane Y
            Point3d apex = (p0 + p1) * 0.5 + plane.YAxis * height;

            // CCW polyline: p0 → p1 → apex → p0
            Polyline triangle = new Polyline(new[] { p0, p1, apex, p0 });
            // The closed polyline is sent to a curve output, and Grasshopper converts it to a
            // polyline curve.
            DA.SetData(0, triangle);
        }

        protected override System.Drawing.Bitmap Icon => Comma.GH.Components.Properties.Resources.Comma_Util_GoldenTriangle;
        public override Guid ComponentGuid => new Guid("4163093F-5AFF-4D7C-9E5F-6E487FA8CC0E");
        public override GH_Exposure Exposure => GH_Exposure.quarternary;

        /// <summary>
        /// The order of the enum matters: the stored int 0 means GoldenTriangle, and Read relies on
        /// that value as its default.
        /// </summary>
        private enum TriMode { GoldenTriangle, GoldenGnomon }
        /// <summary>
        /// The field starts at GoldenTriangle for new components and is replaced by the stored
        /// value when the component is read from a file.
        /// </summary>
        private TriMode _mode = TriMode.GoldenTriangle;
        /// <summary>
        /// This is the key the mode is stored under in the file. Changing it makes saved files load
        /// with the default mode.
        /// </summary>
        private const string ModeKey = "GoldenTriangle.Mode";
    }
}

/*
 * Builds a stepped stair profile in the vertical plane that runs from the guide curve's start
 * point toward its end point. Only the two endpoints matter: their height difference and their
 * horizontal XY distance. A context-menu mode, held in _mode and saved through Write and Read,
 * decides which of rise and run is fixed and which is derived, either from the geometry or from a
 * 630 mm comfort target. SolveInstance picks the step count, the rise per step and the tread
 * depth, and can widen one tread into a middle landing. It then walks the steps to emit the
 * profile polyline, the riser and tread lines, and a 2h + b comfort flag.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;

namespace Comma.GH.Components.Utils
{
    /// <summary>
    /// Grasshopper component for generating stairs geometry from a 3D guide curve.
    /// </summary>
    public class StairLayoutComponent : GH_Component
    {
        #region Nested Types
        /// <summary>
        /// These values are stored as an int under ModeKey, so the member order fixes what saved
        /// numbers mean. TargetRise is 0, and Read falls back to it.
        /// </summary>
        private enum StairMode
        {
            TargetRise,
            TargetRun,
            AutoRun,
            AutoRise
        }
        #endregion

        #region Fields
        /// <summary>
        /// Chosen through the context menu; changing it re-runs the solve.
        /// </summary>
        private StairMode _mode = StairMode.TargetRise;
        private const string ModeKey = "StairLayout.Mode";
        #endregion

        #region Constructor
        public StairLayoutComponent()
          : base(
              "Stair Layout",
              "StLay",
              "Generates a stair profile using a 3D guide curve",
              "Comma",
              "Util"
          )
        { }
        #endregion

        #region Grasshopper Setup
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter(
                "Curve",
                "C",
                "3D guide curve",
                GH_ParamAccess.item
            );
            pManager.AddNumberParameter(
                "Rise",
                "Ri",
                "Target tread height",
                GH_ParamAccess.item,
                180.0
            );
            pManager.AddNumberParameter(
                "Run",
                "Ru",
                "Tread depth",
                GH_ParamAccess.item,
                250.0
            );
            // Total horizontal length of one landing tread, in model units; zero disables the
            // landing.
            pManager.AddNumberParameter(
                "Mid Landing",
                "ML",
                "Middle landing at 0.5t",
                GH_ParamAccess.item,
                0.000
            );
            // Clamped to ±89° in the solve. Positive angles set each riser top back against the
            // walking direction.
            pManager.AddNumberParameter(
                "Angled Riser°",
                "A°",
                "Riser angle from vertical in degrees",
                GH_ParamAccess.item,
                0.0
            );
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter(
                "Curve",
                "C",
                "Stair curve profile",
                GH_ParamAccess.item
            );
            pManager.AddLineParameter(
                "Risers",
                "Ri",
                "Riser lines",
                GH_ParamAccess.list
            );
            pManager.AddLineParameter(
                "Treads",
                "T",
                "Tread top lines",
                GH_ParamAccess.list
            );
            pManager.AddIntegerParameter(
                "Count",
                "N",
                "Number of steps",
                GH_ParamAccess.list
            );
            pManager.AddBooleanParameter(
                "IsComfort",
                "IC",
                "True if 2h + b = 600 to 640 mm",
                GH_ParamAccess.item
            );
        }
        #endregion

        #region Context Menu Methods
        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);

            // Each item is checked against _mode, so the menu marks the active mode.
            Menu_AppendItem(menu,
                "Target Rise (Run fixed)",
                (s, e) => OnModeChanged(StairMode.TargetRise),
                enabled: true,
                @checked: _mode == StairMode.TargetRise
            );

            Menu_AppendItem(menu,
                "Target Run  (Rise fixed)",
                (s, e) => OnModeChanged(StairMode.TargetRun),
                enabled: true,
                @checked: _mode == StairMode.TargetRun
            );

            Menu_AppendSeparator(menu);

            Menu_AppendItem(menu,
                "Auto Run (compute Run from 2h+b)",
                (s, e) => OnModeChanged(StairMode.AutoRun),
                enabled: true,
                @checked: _mode == StairMode.AutoRun
            );

            Menu_AppendItem(menu,
                "Auto Rise (compute Rise from 2h+b)",
                (s, e) => OnModeChanged(StairMode.AutoRise),
                enabled: true,
                @checked: _mode == StairMode.AutoRise
            );
        }

        private void OnModeChanged(StairMode m)
        {
            // Re-choosing the current mode is ignored, which avoids a needless recompute.
            if (_mode == m) return;
            _mode = m;
            Message = m switch
            {
                StairMode.TargetRise => "Target Rise",
                StairMode.TargetRun => "Target Run",
                StairMode.AutoRun => "Auto Run",
                StairMode.AutoRise => "Auto Rise",
                _ => "Stair Layout"
            };
            // Expiring with true reruns SolveInstance using the new mode.
            ExpireSolution(true);
        }
        #endregion

        #region Serialization
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // Written before the base data; Read looks it up under the same key.
            writer.SetInt32(ModeKey, (int)_mode);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            var m = 0;
            // If the key is absent, m stays 0 and the component loads as TargetRise.
            reader.TryGetInt32(ModeKey, ref m);
            _mode = (StairMode)m;
            // Builds the label by inserting a space after the prefix, so AutoRise becomes "Auto
            // Rise", matching the labels set in OnModeChanged.
            Message = _mode.ToString().Replace("Target", "Target ").Replace("Auto", "Auto ");
            return base.Read(reader);
        }
        #endregion

        #region Solve
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // -------- Inputs --------
            Curve guide = null;
            // These initial values are overwritten by GetData, which returns false and ends the
            // solve if any input is missing.
            var rise = 0.175;
            var run = 0.250;
            var middleLanding = 0.0;
            var angleDeg = 0.0;

            if (!DA.GetData(0, ref guide)) return;
            if (!DA.GetData(1, ref rise)) return;
            if (!DA.GetData(2, ref run)) return;
            if (!DA.GetData(3, ref middleLanding)) return;
            if (!DA.GetData(4, ref angleDeg)) return;

            if (guide is null || !guide.IsValid)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid input curve.");
                return;
            }
            // Only positivity is checked here; the middle landing and the angle are not
            // constrained.
            if (rise <= 0 || run <= 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Rise and Run must be > 0.");
                return;
            }

            // -------- Scale from model units to millimeters --------
            var scale = 1.0;
            var doc = RhinoDoc.ActiveDoc;
            if (doc != null)
            {
                // Rise and Run stay in model units throughout. This factor converts to millimetres
                // only for the Auto targets and the comfort check. For example, in metres the
                // factor is 1000, so a rise of 0.18 reads as 180 mm.
                scale = RhinoMath.UnitScale(doc.ModelUnitSystem, UnitSystem.Millimeters);
                if (scale <= 0) scale = 1.0;
            }

            // -------- Curve frame & horizontal LENGTH from XY projection --------
            var p0 = guide.PointAtStart;
            var p1 = guide.PointAtEnd;

            var dz = p1.Z - p0.Z; // overall vertical delta

            var p0xy = new Point3d(p0.X, p0.Y, 0.0);
            var dir = new Point3d(p1.X, p1.Y, 0.0) - p0xy;

            // The length is read before Unitize, which rescales dir to length 1.
            var L = dir.Length;     // horizontal length (XY)
            // Fails when the start and end share an XY position, as with a vertical or closed
            // curve.
            if (!dir.Unitize() || dir.Length < 1e-9)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Curve XY projection has near-zero length; cannot define horizontal direction.");
                return;
            }

            // Compose frame: X = XY direction, Z = global Z (vertical), Y = Z × X
            var yAxis = Vector3d.CrossProduct(Vector3d.ZAxis, dir);
            if (!yAxis.Unitize() || yAxis.Length < 1e-9)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to establish a valid orientation frame.");
                return;
            }

            // The origin is the full 3D start point, so the profile begins at the curve's start
            // height.
            var plane = new Plane(p0, dir, yAxis);

            // -------- Angular riser setup (degrees from vertical) --------
            double angleRad = RhinoMath.ToRadians(angleDeg);
            // Keeps tan finite; at 89° it is about 57 times the rise.
            const double limitRad = 89.0 * Math.PI / 180.0;
            if (angleRad > limitRad) angleRad = limitRad;
            if (angleRad < -limitRad) angleRad = -limitRad;

            // Total horizontal setback of all risers combined. The solvers add it to L, so that
            // treads covering L plus this amount end at L once the risers pull the profile back.
            var riserHorizOffset = Math.Tan(angleRad) * Math.Abs(dz);

            // -------- Compute N, risePerStep (dz_step), runPerStep (R_step) --------
            int N;
            double dzStep;         // signed vertical per step
            double Rc, Ltg; // horizontal run and left landing length

            switch (_mode)
            {
                // ---------- TARGET RISE (Run fixed) ----------
                case StairMode.TargetRise: // Target Rise (Run fixed)
                    {
                        Rc = run;
                        // Ltg is only the length beyond a normal tread, and it applies when Mid
                        // Landing exceeds the run. Example: a run of 250 and a Mid Landing of 1000
                        // give an Ltg of 750.
                        Ltg = (middleLanding > 1e-9 && middleLanding > Rc) ? (middleLanding - Rc) : 0.0; // Left landing horizontal

                        // Solve N: N * R + Ltg = L + riserHorizOffset   -> N = (L + riserHorizOffset - Ltg)/R
                        var Nexact = (L + riserHorizOffset - Ltg) / Rc;
                        // Rounding lets the end miss L slightly. Example: L 3000 with no offset or
                        // landing and a run of 250 gives N 12, and with dz 2100 each step rises
                        // 175. With the 750 landing above, N becomes 9 and each step rises about
                        // 233.3.
                        N = Math.Max(1, (int)Math.Round(Nexact));

                        dzStep = (N == 0 ? 0.0 : dz / N);
                        break;
                    }

                // ---------- TARGET RUN (Rise fixed) ----------
                // Sum_vertical = N * sign(dzTotal) * rise = dzTotal
                // Sum_horiz    = L + riserHorizOffset
                // If middle landing: (N - 1) * R_step + L_step = L + riserHorizOffset
                // If no middle landing: N * R_step = L + riserHorizOffset
                case StairMode.TargetRun: // Target Run (Rise fixed)
                    {
                        // A dz of zero still yields one flat step because of the Max. Example: dz
                        // 2100 and rise 180 give 11.67, rounded to 12, so each step rises 175.
                        N = Math.Max(1, (int)Math.Round(Math.Abs(dz) / rise));
                        dzStep = (N == 0 ? 0.0 : dz / N);

                        var Rtarg = (L + riserHorizOffset) / N; // baseline uniform horizontal per step if no landing

                        if (middleLanding > 1e-9 && N > 1 && middleLanding > Rtarg)
                        {
                            // Assume the **launch/landing** at mid is longer than others by  g = L_tg - R_step
                            // N*R_step + g = L + riserHorizOffset => R_step = (L + riserHorizOffset - g)/N
                            Rc = (L - middleLanding + riserHorizOffset) / (N - 1);
                            if (Rc <= 0)
                            {
                                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Computed run ≤ 0.");
                                return;
                            }
                            Ltg = Math.Max(0.0, middleLanding - Rc);
                        }
                        else
                        {
                            // No middle landing → uniform horizontal per step (plus riser offset handled by angle)
                            Rc = Rtarg;
                            Ltg = 0.0;
                        }
                        break;
                    }

                // ---------- AUTO RUN (Rise fixed, comfort rule -> Run) ----------
                // Pick Run from comfort rule, then solve exactly like TargetRise.
                case StairMode.AutoRun:
                    {
                        // The 630 mm target lies inside the 600–640 band checked at the end.
                        // Example: a rise of 180 mm gives a run of 270 mm.
                        const double target = 630.0;
                        var riseMm = rise * scale;
                        var run_mm = target - 2.0 * riseMm;
                        // Rises above 310 mm would produce a run under 10 mm, so the run is
                        // floored at 10 mm.
                        if (run_mm < 10.0)
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "AutoRun computed run < 10 mm; clamped.");
                            run_mm = 10.0;
                        }
                        // Converted back to model units before the same solve that TargetRise
                        // uses.
                        Rc = run_mm / scale;

                        Ltg = (middleLanding > 1e-9 && middleLanding > Rc) ? (middleLanding - Rc) : 0.0;

                        var Nexact = (L + riserHorizOffset - Ltg) / Rc;
                        N = Math.Max(1, (int)Math.Round(Nexact));

                        dzStep = (N == 0 ? 0.0 : dz / N);
                        break;
                    }

                // Pick Rise from comfort rule, then solve exactly like TargetRun.
                case StairMode.AutoRise:
                // Also catches any mode value outside the four members, such as an unknown integer
                // read from a file.
                default:
                    {
                        const double target = 630.0;
                        var runMm = run * scale;
                        // Example: a run of 250 mm gives a rise of 190 mm. Runs of 630 mm or more
                        // give no positive rise and fall back to 10 mm.
                        var rise_mm = (target - runMm) / 2.0;
                        if (rise_mm <= 0)
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "AutoRise computed rise ≤ 0; forcing small positive value.");
                            rise_mm = 10.0;
                        }
                        var riseAuto = rise_mm / scale;

                        N = Math.Max(1, (int)Math.Round(Math.Abs(dz) / riseAuto));
                        dzStep = (N == 0 ? 0.0 : dz / N);

                        // Baseline uniform horizontal per step
                        Rc = (L + riserHorizOffset) / N; // baseline uniform horizontal per step (without landing)

                        if (middleLanding > 1e-9 && N > 1 && middleLanding > Rc)
                        {
                            // Same landing split as TargetRun; the comfort-derived rise only sets
                            // N.
                            Rc = (L - middleLanding + riserHorizOffset) / (N - 1);
                            if (Rc <= 0)
                            {
                                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Computed run ≤ 0.");
                                return;
                            }
                            Ltg = Math.Max(0.0, middleLanding - Rc);

                        }
                        else
                        {
                            Ltg = 0.0; // no middle landing
                        }

                        break;
                    }
            }

            // -------- Build local XZ profile along slope --------
            // Using an angle for the riser lines
            var slopeMag = Math.Abs(dzStep);
            // Negative, so that positive angles set each riser top back. Summed over N steps,
            // these offsets equal minus riserHorizOffset.
            var riserHorizStep = -Math.Tan(angleRad) * slopeMag;

            var profileXZ = new List<Point2d>();
            var treadsLines = new List<Line>();
            var risersLines = new List<Line>();

            double xL = 0.0, zL = 0.0;
            profileXZ.Add(new Point2d(xL, zL));
            // With a landing, the extra length goes after step ceil(N/2); for N 9, that is after
            // the fifth step.
            var splitIndex = (Ltg > 1e-9) ? (int)Math.Ceiling(N / 2.0) : N;

            // Each step appends two points, the riser top and the tread end, so the profile holds
            // 2N + 1 points, plus one more for a landing.
            for (var i = 0; i < N; i++)
            {
                // Start of slanted riser at (xL, zL)
                var xBot = xL;
                var zBot = zL;

                // Riser end (tilted)
                var xTop = xL + riserHorizStep;
                var zTop = zL + dzStep;
                // Point2d.Y holds the vertical coordinate here, not the plane's Y.
                profileXZ.Add(new Point2d(xTop, zTop));
                risersLines.Add(LineFromXZ(plane, new Point2d(xBot, zBot), new Point2d(xTop, zTop)));

                // Tread top
                var xTread = xTop + Rc;
                profileXZ.Add(new Point2d(xTread, zTop));
                treadsLines.Add(LineFromXZ(plane, new Point2d(xTop, zTop), new Point2d(xTread, zTop)));

                // advance for next step
                xL = xTread;
                zL = zTop;

                // add left-landing run after the N*/2-th step
                if (Ltg > 1e-9 && i == splitIndex - 1)
                {
                    // The landing extends the current tread horizontally at the same height, and
                    // the next riser starts from the new end.
                    xL += Ltg;
                    profileXZ.Add(new Point2d(xL, zL));
                }
            }

            // -------- Local → global polyline and curve --------
            var ptsW = new List<Point3d>(profileXZ.Count);
            foreach (var s in profileXZ)
            {
                // Global = Origin + x*X + z*Z  where our "XZ" are plane coords (x in plane.XAxis, z in plane.ZAxis)
                ptsW.Add(plane.Origin + plane.XAxis * s.X + plane.ZAxis * s.Y);
            }

            if (ptsW.Count < 2)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Generated profile is degenerate.");
                return;
            }

            var outCurve = new Polyline(ptsW).ToPolylineCurve();

            DA.SetData(0, outCurve);
            DA.SetDataList(1, risersLines);
            DA.SetDataList(2, treadsLines);
            // N is written as a single value.
            DA.SetData(3, N);

            // Comfort info (uses Run per step and rise per step)
            var comfortSum = (2.0 * slopeMag + Rc) * scale;

            // The sum uses the ordinary tread Rc rather than the landing, converted to
            // millimetres. Example: a rise of 175 and a run of 250 in millimetres give 600, which
            // counts as comfortable because both bounds are inclusive.
            var isComfort = comfortSum >= 600.0 && comfortSum <= 640.0;
            DA.SetData(4, isComfort);
            if (!isComfort)
            {
                AddRuntimeMessage(
                    GH_RuntimeMessageLevel.Remark,
                    $"2h + b = {comfortSum:0.#} mm (outside 600–640 mm)."
                );
            }
        }

        // -------- Helper: local XZ → world Line on the stair plane --------
        private static Line LineFromXZ(Plane pl, Point2d aXZ, Point2d bXZ)
        {
            // Maps the 2D X onto the plane's horizontal XAxis and the 2D Y onto its ZAxis, world
            // up, so every line lies in the vertical stair plane.
            var A = pl.Origin + pl.XAxis * aXZ.X + pl.ZAxis * aXZ.Y;
            var B = pl.Origin + pl.XAxis * bXZ.X + pl.ZAxis * bXZ.Y;
            return new Line(A, B);
        }
        #endregion

        #region Icon
        protected override System.Drawing.Bitmap Icon
          => Comma.GH.Components.Properties.Resources.Comma_Util_StairLayoutpng;
        #endregion

        #region Identity
        public override Guid ComponentGuid
          => new Guid("11706395-557F-4C20-9519-62265C6615D4");
        #endregion

        #region Exposure
        public override GH_Exposure Exposure
          => GH_Exposure.primary;
        #endregion
    }
}

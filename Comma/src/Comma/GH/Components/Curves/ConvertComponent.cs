/*
 * Converts a curve into a polyline, or into a polycurve of arcs and lines, depending on a mode
 * picked from the component's context menu. The mode lives in _mode, is shown as the component
 * message and is saved and restored under the _itemName key. Each solve reads the tolerances and
 * can simplify a copy of the curve first. It raises negative values to zero and runs the
 * conversion for the current mode. If the conversion gives nothing usable, it falls back to the
 * working curve.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Collections;
using Rhino.Geometry;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Comma.GH.Components.Curves
{
    public class ConvertComponent : GH_Component
    {
        #region Members
        /// <summary>
        /// Defaults to Lines, the zero value, until a menu choice or a saved file sets it.
        /// </summary>
        private OutputMode _mode;
        /// <summary>
        /// Write and Read use this same key, so saved files only restore the mode while both agree.
        /// </summary>
        private const string _itemName = "ConvertOutputMode";
        #endregion

        #region Constructor
        public ConvertComponent()
          : base("Convert Curve", "Convert", "Convert curves to polylines using angle and distance tolerances.", "Comma", "Curve")
        {
            SetCustomMessage();
        }
        #endregion

        #region Methods

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curve", "C", "Curve to convert", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Simplify", "S", "Simplify input curve before converting", GH_ParamAccess.item, false);
            pManager.AddNumberParameter("Angle Tolerance", "A", "Maximum angle tolerance", GH_ParamAccess.item, 5);
            pManager.AddNumberParameter("Tolerance", "T", "Maximum distance tolerance", GH_ParamAccess.item, 1);
            pManager.AddNumberParameter("Min Length", "MinL", "Minimum allowed segment length", GH_ParamAccess.item, 0.0);
            pManager.AddNumberParameter("Max Length", "MaxL", "Maximum allowed segment length", GH_ParamAccess.item, 0.0);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Curve", "C", "Converted curves", GH_ParamAccess.list);
        }

        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);
            // The checked flag marks the current mode, so exactly one item appears ticked.
            Menu_AppendItem(menu, "Lines", (s, e) => OnModeChanged(OutputMode.Lines), true, _mode == OutputMode.Lines);
            Menu_AppendItem(menu, "Arcs", (s, e) => OnModeChanged(OutputMode.Arcs), true, _mode == OutputMode.Arcs);
        }

        private void OnModeChanged(OutputMode newMode)
        {
            // Picking the mode that is already active does nothing, so no needless recompute
            // happens.
            if (_mode != newMode)
            {
                _mode = newMode;
                SetCustomMessage();
                // The new mode only takes effect through this recompute, since SolveInstance reads
                // _mode.
                ExpireSolution(true);
            }
        }

        private void SetCustomMessage()
        {
            Message = _mode.ToString();
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetInt32(_itemName, (int)_mode);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // Seeding with the current mode keeps it unchanged when the key is absent, because
            // TryGetInt32 only writes on success.
            int modeIndex = (int)_mode;
            reader.TryGetInt32(_itemName, ref modeIndex);
            _mode = (OutputMode)modeIndex;
            SetCustomMessage();
            return base.Read(reader);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Curve crv = null;

            if (!DA.GetData(0, ref crv) || crv == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Invalid curve input.");
                return;
            }

            bool simplifyInput = false;
            DA.GetData(1, ref simplifyInput);

            double angleTolerance = 5.0;
            double distanceTolerance = 1.0;
            double minLength = 0.0;
            double maxLength = 0.0;

            DA.GetData(2, ref angleTolerance);
            DA.GetData(3, ref distanceTolerance);
            DA.GetData(4, ref minLength);
            DA.GetData(5, ref maxLength);

            // The angle input is in degrees, so the default of 5 becomes about 0.087 radians for
            // both Simplify and the conversion.
            double angleRadians = RhinoMath.ToRadians(angleTolerance);

            // Working on a duplicate leaves the input curve untouched by Simplify and the
            // conversion.
            Curve workingCurve = crv.DuplicateCurve();
            if (simplifyInput)
            {
                // Simplify receives the distance tolerance as entered, since the clamping below
                // happens afterward.
                var simplifiedCurve = workingCurve.Simplify(CurveSimplifyOptions.All, distanceTolerance, angleRadians);
                if (simplifiedCurve != null)
                {
                    workingCurve = simplifiedCurve;
                }
            }

            if (distanceTolerance < 0.0)
            {
                distanceTolerance = 0.0;
            }

            if (minLength < 0.0)
            {
                minLength = 0.0;
            }

            // Negative lengths are raised to zero, the same value as the input defaults.
            if (maxLength < 0.0)
            {
                maxLength = 0.0;
            }

            Curve resultCurve = null;

            if (_mode == OutputMode.Arcs)
            {
                // ToArcsAndLines and ToPolyline both take the distance tolerance first, then the angle.
                var arcsAndLines = workingCurve.ToArcsAndLines(distanceTolerance, angleRadians, minLength, maxLength);
                // A result with no spans is treated like a failed conversion.
                if ((arcsAndLines != null) && (arcsAndLines.SpanCount > 0))
                {
                    resultCurve = arcsAndLines;
                }
            }
            else
            {
                var polyline = workingCurve.ToPolyline(distanceTolerance, angleRadians, minLength, maxLength);
                // At least two points are required so that the polyline has a segment.
                if ((polyline != null) && (polyline.PointCount > 1))
                {
                    resultCurve = polyline;
                }
            }

            if (resultCurve is null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Conversion failed. Outputting simplified/original curve instead.");
                // The fallback is the simplified curve when simplification succeeded, and
                // otherwise a copy of the input.
                resultCurve = workingCurve;
            }

            DA.SetData(0, resultCurve);
        }

        protected override Bitmap Icon => Properties.Resources.Comma_Curve_Convert;

        public override Guid ComponentGuid
        {
            get { return new Guid("DF2AB7F4-C4CD-4F9C-81A1-04F542F7D7F1"); }
        }

        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.quinary;
            }
        }

        #endregion

        /// <summary>
        /// The numeric values are what Write stores, so reordering them would change how saved
        /// files read back.
        /// </summary>
        private enum OutputMode
        {
            Lines = 0,
            Arcs = 1,
        }
    }
}

/*
 * Extends a curve along a surface from its start, its end or both, as chosen by an integer input
 * cast to Rhino's CurveEnd. SolveInstance first checks that each requested end lies on the surface
 * within the document's absolute tolerance, then calls Curve.ExtendOnSurface. Whenever a check or
 * the extension fails, the input curve is passed through unchanged and the component label reads
 * "Can't extend".
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Rhino;
using Rhino.Geometry;
using System;
using System.Drawing;

namespace Comma.GH.Components.Curves
{
    public class ExtendOnSurfaceComponent : GH_Component
    {
        public ExtendOnSurfaceComponent()
            : base("Extend On Surface", "ExtOnSrf",
                "Extend a curve on a surface",
                "Comma", "Curve")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curve", "C", "Curve to extend", GH_ParamAccess.item);
            pManager.AddSurfaceParameter("Surface", "S", "Surface for extend operation", GH_ParamAccess.item);
            // Default 3 means both ends; the named values 0 to 3 follow the order of
            // Rhino.Geometry.CurveEnd (None, Start, End, Both), which the solve relies on when it
            // casts the integer.
            pManager.AddIntegerParameter("CurveEnd", "CE", "Right-click to select curve end type", GH_ParamAccess.item, 3);

            if (pManager[2] is Param_Integer curveEndParam)
            {
                curveEndParam.AddNamedValue("None", 0);
                curveEndParam.AddNamedValue("Start", 1);
                curveEndParam.AddNamedValue("End", 2);
                curveEndParam.AddNamedValue("Both", 3);
            }
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Curve", "C", "Extended curve", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Curve _Curve = null;
            Surface _Surface = null;
            int _CurveEnd = 3;

            if (!DA.GetData(0, ref _Curve))
                return;

            if (!DA.GetData(1, ref _Surface))
                return;

            if (!_Curve.IsValid)
                return;

            if (!_Surface.IsValid)
                return;

            // Read after the validity checks and without a return, so a missing CurveEnd keeps the
            // default of both ends.
            DA.GetData(2, ref _CurveEnd);

            Rhino.Geometry.CurveEnd curveEnd = (Rhino.Geometry.CurveEnd)_CurveEnd;

            double tolerance = Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;

            // An end counts as on the surface when the surface's closest point to it lies within
            // tolerance; a failed closest-point search also counts as off the surface.
            bool startFound = _Surface.ClosestPoint(_Curve.PointAtStart, out double inu, out double inv);
            Point3d closeStart = _Surface.PointAt(inu, inv);
            bool isAStart = startFound && closeStart.DistanceTo(_Curve.PointAtStart) <= tolerance;

            bool endFound = _Surface.ClosestPoint(_Curve.PointAtEnd, out double enu, out double env);
            Point3d closeEnd = _Surface.PointAt(enu, env);
            bool isAEnd = endFound && closeEnd.DistanceTo(_Curve.PointAtEnd) <= tolerance;

            bool doIt = true;

            switch (curveEnd)
            {
                case Rhino.Geometry.CurveEnd.None:
                    doIt = false;
                    break;

                case Rhino.Geometry.CurveEnd.Start:
                    if (!isAStart)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Curve start is not on the surface.");
                        doIt = false;
                    }
                    break;

                case Rhino.Geometry.CurveEnd.End:
                    if (!isAEnd)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Curve end is not on the surface.");
                        doIt = false;
                    }
                    break;

                case Rhino.Geometry.CurveEnd.Both:
                    if (!isAStart)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Curve start is not on the surface.");
                    }
                    if (!isAEnd)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Curve end is not on the surface.");
                    }
                    // Each off-surface end gets its own warning, and the extension goes ahead only
                    // when both ends are on the surface.
                    doIt = isAEnd && isAStart;
                    break;
            }

            // Passing the original curve on every failure gives downstream components a curve
            // rather than nothing; choosing None also lands here, so it simply returns the input.
            if (!doIt)
            {
                DA.SetData(0, _Curve);
                Message = "Can't extend";
                return;
            }

            // A null result is handled like a failed check below.
            Curve Extended = _Curve.ExtendOnSurface(curveEnd, _Surface);

            if (Extended == null)
            {
                DA.SetData(0, _Curve);
                Message = "Can't extend";
                return;
            }

            DA.SetData(0, Extended);
            Message = "Extended";
        }

        protected override Bitmap Icon => Properties.Resources.Comma_Grasshopper_Components_Curve_ExtendOnSrf;

        public override Guid ComponentGuid => new Guid("82664E30-C3B1-43E0-ABAF-E33DA9F4050A");

        public override GH_Exposure Exposure => GH_Exposure.tertiary;
    }
}

/*
 * Divides one curve into points using one of seven distribution modes and returns the points,
 * their tangents and their curve parameters as three aligned lists. SolveInstance reads the inputs
 * by index and builds parallel parameter and point lists in the branch for the chosen mode. It
 * then hands both lists to ApplyExclusion, which may drop one or two entries by position. Tangents
 * are computed only afterwards, from the surviving parameters on the original curve, so every mode
 * must end with parameters in that curve's own domain. ParseSpacings turns the text input into the
 * list of arc lengths used by the exact-spacings mode.
 */
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Rhino;
using Rhino.Geometry;
using Rhino.Runtime;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Comma.GH.Components.Curves
{
    public class DivideCurvePlusComponent : GH_Component
    {
        /// <summary>
        /// Integer values of the Distribution input are cast straight to this enum, so the
        /// declaration order fixes the numbers shown beside each member; any value outside 0 to 6
        /// reaches the default branch, which divides by count.
        /// </summary>
        private enum FlexibleType
        {
            EqualByNumber,          // 0: Equal distribution by number
            EqualByLength,          // 1: Equal distribution by target length
            FlexibleFirst,          // 2: By exact spacing (flexible first)
            FlexibleMiddle,         // 3: By exact spacing (flexible middle)
            FlexibleLast,           // 4: By exact spacing (flexible last)
            FlexibleFirstAndLast,   // 5: By exact spacing (flexible first and last)
            ExactSpacings           // 6: By exact spacings
        }

        /// <summary>
        /// Cast directly from the Exclude input in the same way; a value outside 0 to 6 makes
        /// ApplyExclusion return without removing anything.
        /// </summary>
        private enum ExcludeType
        {
            None,                   // 0: None
            First,                  // 1: First
            Last,                   // 2: Last
            FirstAndLast,           // 3: First and last
            Second,                 // 4: Second
            SecondToLast,           // 5: Second to last
            SecondAndSecondToLast   // 6: Second and second to last
        }

        public DivideCurvePlusComponent()
            : base("Divide Curve Plus", "Divide+",
                "Divide a curve in points with additional options",
                "Comma", "Curve")
        {
        }

        /// <summary>
        /// SolveInstance reads inputs by these positions (0 curve, 1 distribution, 2 length, 3
        /// count, 4 exclude, 5 spacings), so inserting or reordering a parameter shifts every index
        /// used there and in the pManager lookups below.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curve", "C", "Curve to divide", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Distribution", "D", "Method to divide", GH_ParamAccess.item, (int)FlexibleType.EqualByNumber);

            var distributionParam = pManager[1] as Param_Integer;
            distributionParam.AddNamedValue("Equal distribution by number", (int)FlexibleType.EqualByNumber);
            distributionParam.AddNamedValue("Equal distribution by target length", (int)FlexibleType.EqualByLength);
            distributionParam.AddNamedValue("By exact spacing (flexible first)", (int)FlexibleType.FlexibleFirst);
            distributionParam.AddNamedValue("By exact spacing (flexible middle)", (int)FlexibleType.FlexibleMiddle);
            distributionParam.AddNamedValue("By exact spacing (flexible last)", (int)FlexibleType.FlexibleLast);
            distributionParam.AddNamedValue("By exact spacing (flexible first and last)", (int)FlexibleType.FlexibleFirstAndLast);
            distributionParam.AddNamedValue("By exact spacings", (int)FlexibleType.ExactSpacings);

            pManager.AddNumberParameter("Length", "L", "Length of segments", GH_ParamAccess.item, 1000);
            pManager.AddIntegerParameter("Count", "N", "Number of segments", GH_ParamAccess.item, 10);
            pManager.AddIntegerParameter("Exclude", "E", "Exclude options", GH_ParamAccess.item, (int)ExcludeType.None);

            // Spacings input for exact spacings mode
            pManager.AddTextParameter("Spacings", "S",
                "Exact spacing values for 'By exact spacings' mode.\nFormat: space-separated values, use N*L for N repetitions of length L.\nExample: \"115 15*200 115\"\nRemainder is left at the end.",
                GH_ParamAccess.item, "115 15*200 115");

            // Exclude's named values are attached after Spacings is registered; index 4 still
            // points to Exclude because registration order, not statement order, sets the index.
            var excludeParam = pManager[4] as Param_Integer;
            excludeParam.AddNamedValue("None (all included)", (int)ExcludeType.None);
            excludeParam.AddNamedValue("First", (int)ExcludeType.First);
            excludeParam.AddNamedValue("Last", (int)ExcludeType.Last);
            excludeParam.AddNamedValue("First and last", (int)ExcludeType.FirstAndLast);
            excludeParam.AddNamedValue("Second", (int)ExcludeType.Second);
            excludeParam.AddNamedValue("Second to last", (int)ExcludeType.SecondToLast);
            excludeParam.AddNamedValue("Second and second to last", (int)ExcludeType.SecondAndSecondToLast);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddPointParameter("Points", "P", "Division points", GH_ParamAccess.list);
            pManager.AddVectorParameter("Tangents", "T", "Tangent vectors at division points", GH_ParamAccess.list);
            pManager.AddNumberParameter("Parameters", "t", "Parameter values at division points", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Curve crv = null;
            int distType = 0;
            double length = 1000;
            int count = 10;
            int exclude = 0;
            string spacingsText = "115 15*200 115";

            // Inputs 0 to 4 are required, and a missing one ends the solve with no outputs;
            // Spacings is optional and keeps its default text if unset.
            if (!DA.GetData(0, ref crv)) return;
            if (!DA.GetData(1, ref distType)) return;
            if (!DA.GetData(2, ref length)) return;
            if (!DA.GetData(3, ref count)) return;
            if (!DA.GetData(4, ref exclude)) return;
            DA.GetData(5, ref spacingsText);

            double crvLength = crv.GetLength();
            // Falls back to 0.01 when no Rhino document is active; this tolerance is both the
            // minimum accepted length and the distance used to merge duplicate points in the
            // flexible-middle mode.
            double tol = RhinoDoc.ActiveDoc?.ModelAbsoluteTolerance ?? 0.01;

            if (!crv.IsValid || crv == null)
                return;

            // This check and the count check run for every mode, so even modes that ignore Length
            // or Count fail when those inputs are out of range.
            if (length < tol)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Division length too small, operation aborted.");
                return;
            }

            if (count < 1)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The division count must be at least 1.");
                return;
            }

            List<Point3d> pts = new List<Point3d>();
            List<double> pars = new List<double>();

            FlexibleType type = (FlexibleType)distType;

            switch (type)
            {
                case FlexibleType.EqualByNumber:
                    pars.AddRange(crv.DivideByCount(count, true, out Point3d[] equalPoints));
                    pts.AddRange(equalPoints);
                    break;

                case FlexibleType.EqualByLength:
                    // Rounds down so segments are at least the target length, apart from the
                    // epsilon, which keeps an exact ratio computed as, say, 9.9999999 from losing
                    // a segment. Example: a 10500 curve with length 1000 gives floor(10.5) = 10
                    // segments of 1050; an 800 curve gives 0, raised to 1, so only the two ends
                    // are returned.
                    int segmentCount = (int)Math.Floor(crvLength / length + 1e-6);
                    if (segmentCount < 1)
                        segmentCount = 1;
                    pars.AddRange(crv.DivideByCount(segmentCount, true, out Point3d[] byLengthPoints));
                    pts.AddRange(byLengthPoints);
                    break;

                case FlexibleType.FlexibleFirst:
                    // Dividing in reverse measures full lengths back from the curve end, leaving
                    // the short leftover piece at the start, and the curve start is then added
                    // explicitly to bound that piece. When the division returns null, neither list
                    // gets the start point, so the outputs are empty.
                    double[] flexFirstParams = crv.DivideByLength(length, true, true, out Point3d[] flexFirstPoints);
                    if (flexFirstParams != null)
                    {
                        pars.Add(crv.Domain.T0);
                        pars.AddRange(flexFirstParams);
                    }
                    if (flexFirstPoints != null)
                    {
                        pts.Add(crv.PointAtStart);
                        pts.AddRange(flexFirstPoints);
                    }
                    break;

                case FlexibleType.FlexibleMiddle:
                    // Only the success flag is used: a curve that cannot be length-parameterized
                    // is rejected before the midpoint lookup.
                    if (!crv.NormalizedLengthParameter(1.0, out _))
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to compute the normalized length parameter for the end.");
                        return;
                    }

                    double midLength = crvLength / 2.0;

                    if (!crv.LengthParameter(midLength, out double splitParam))
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to compute midpoint parameter.");
                        return;
                    }

                    // Splitting at half the arc length lets the first half be divided forward and
                    // the second half in reverse, so the leftover lengths of both halves end up
                    // next to the middle instead of at the curve ends.
                    Curve[] splitParts = crv.Split(splitParam);
                    if (splitParts == null || splitParts.Length != 2)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Curve splitting failed.");
                        return;
                    }

                    Curve firstHalf = splitParts[0];
                    Curve secondHalf = splitParts[1];

                    firstHalf.DivideByLength(length, true, false, out Point3d[] firstPts);
                    secondHalf.DivideByLength(length, true, true, out Point3d[] secondPts);
                    // A half shorter than the length cannot be divided.
                    if (firstPts == null || secondPts == null)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Curve is too short to divide by this length.");
                        return;
                    }

                    List<Point3d> combined = new List<Point3d>();
                    combined.AddRange(firstPts);
                    combined.AddRange(secondPts);

                    // Points from the two halves can coincide, for example where the halves meet;
                    // any within tol of each other are merged before they are mapped back.
                    List<Point3d> culledPts = Point3d.CullDuplicates(combined, tol).ToList();

                    pars.Clear();
                    pts.Clear();

                    // Only points come back from the halves, so each one is projected onto the
                    // original curve to get a parameter there; a point whose projection fails is
                    // dropped from both lists, keeping them aligned.
                    foreach (var pt in culledPts)
                    {
                        if (crv.ClosestPoint(pt, out double t))
                        {
                            pars.Add(t);
                            pts.Add(crv.PointAt(t));
                        }
                    }
                    break;

                case FlexibleType.FlexibleLast:
                    // Forward division puts the leftover piece at the end, and the curve end is
                    // appended to bound it; null results leave the outputs empty.
                    double[] flexLastParams = crv.DivideByLength(length, true, false, out Point3d[] flexLastPts);
                    if (flexLastParams != null)
                    {
                        pars.AddRange(flexLastParams);
                        pars.Add(crv.Domain.T1);
                    }
                    if (flexLastPts != null)
                    {
                        pts.AddRange(flexLastPts);
                        pts.Add(crv.PointAtEnd);
                    }
                    break;

                case FlexibleType.FlexibleFirstAndLast:
                    if (!crv.NormalizedLengthParameter(1.0, out _))
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to compute the normalized length parameter for the end.");
                        return;
                    }

                    Point3d[] flexBothPts;
                    // Divides without end points only to find where the full-length steps stop;
                    // just the last returned parameter is used.
                    double[] flexBothParams = crv.DivideByLength(length, false, false, out flexBothPts);
                    // A curve no longer than the length has no division inside it.
                    if (flexBothParams == null || flexBothParams.Length == 0)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Curve is too short to divide by this length.");
                        return;
                    }
                    // The last value returned by DivideByLength is a curve parameter, so the
                    // length up to it is measured.
                    double prevLength = crv.GetLength(new Interval(crv.Domain.T0, flexBothParams[flexBothParams.Length - 1]));
                    // Half of the length left after the last division is cut from each side, so
                    // the leftover is split between the first and last segments.
                    crv.LengthParameter((crvLength - prevLength) * 0.5, out double startParam);
                    // Example: on a 10500 curve with length 1000 and the last division at 10000,
                    // the leftover is 500, so the trim runs from arc length 250 to 10250 and the
                    // final segments are 250, ten of 1000, and 250.
                    crv.LengthParameter(crvLength - ((crvLength - prevLength) * 0.5), out double endParam);
                    Curve trimmedCurve = crv.Trim(startParam, endParam);

                    if (trimmedCurve == null)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to trim the curve.");
                        return;
                    }

                    Point3d[] divisionPts;
                    // The trimmed curve is divided with its ends included, so its two ends become
                    // the inner ends of the short first and last segments.
                    double[] equalDivisionParams = trimmedCurve.DivideByLength(length, true, out divisionPts);

                    if (equalDivisionParams == null || divisionPts == null)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Division failed.");
                        return;
                    }

                    pars.Clear();
                    pts.Clear();

                    // Only points are taken from the trimmed curve, so each is projected back onto
                    // the original with ClosestPoint, with the original start and end framing
                    // them.
                    pars.Add(crv.Domain.T0);
                    pts.Add(crv.PointAtStart);

                    foreach (var pt in divisionPts)
                    {
                        if (crv.ClosestPoint(pt, out var t))
                        {
                            pars.Add(t);
                            pts.Add(crv.PointAt(t));
                        }
                    }

                    pars.Add(crv.Domain.T1);
                    pts.Add(crv.PointAtEnd);
                    break;

                case FlexibleType.ExactSpacings:
                    List<double> spacings = ParseSpacings(spacingsText);
                    if (spacings == null || spacings.Count == 0)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid spacing values. Use format: \"115 15*200 115\"");
                        return;
                    }

                    // currentPos is the cumulative arc length from the start. Example: "115 15*200
                    // 115" on a 4000 curve places points at 115, 315 up to 3115, and 3230, plus
                    // the start; the 770 left after 3230 gets no end point.
                    double currentPos = 0;
                    pars.Add(crv.Domain.T0);
                    pts.Add(crv.PointAtStart);

                    foreach (double spacing in spacings)
                    {
                        currentPos += spacing;
                        // Reaching or passing the curve length stops placement, so remaining
                        // spacings are ignored and the curve end is never added; on a curve
                        // exactly 3230 long, the last position of the example equals the length
                        // and is skipped.
                        if (currentPos >= crvLength)
                            break;

                        if (crv.LengthParameter(currentPos, out double t))
                        {
                            pars.Add(t);
                            pts.Add(crv.PointAt(t));
                        }
                    }

                    break;

                // Out-of-range distribution values fall back to division by count.
                default:
                    pars.AddRange(crv.DivideByCount(count, true, out Point3d[] defaultPts));
                    pts.AddRange(defaultPts);
                    break;
            }

            ExcludeType excludeEnum = (ExcludeType)exclude;
            // Exclusion runs before tangents are computed so the three outputs keep the same count
            // and order.
            ApplyExclusion(ref pars, ref pts, excludeEnum);

            List<Vector3d> tangs = new List<Vector3d>();
            foreach (var param in pars)
            {
                tangs.Add(crv.TangentAt(param));
            }

            DA.SetDataList(0, pts);
            DA.SetDataList(1, tangs);
            DA.SetDataList(2, pars);

            // The label names the mode and is set only after outputs are written, since every
            // error path returns earlier.
            switch (type)
            {
                case FlexibleType.EqualByNumber:
                    Message = "By number";
                    break;

                case FlexibleType.EqualByLength:
                    Message = "By length";
                    break;

                case FlexibleType.FlexibleFirst:
                    Message = "Flexible first";
                    break;

                case FlexibleType.FlexibleMiddle:
                    Message = "Flexible middle";
                    break;

                case FlexibleType.FlexibleLast:
                    Message = "Flexible last";
                    break;

                case FlexibleType.FlexibleFirstAndLast:
                    Message = "Flexible first and last";
                    break;

                case FlexibleType.ExactSpacings:
                    Message = "Exact spacings";
                    break;

                default:
                    Message = "";
                    break;
            }
        }

        /// <summary>
        /// Returns null when any token is malformed or not positive, rejecting the whole text
        /// instead of skipping a value; text with no tokens returns an empty list, which the caller
        /// also treats as invalid. Numbers use invariant culture, so the decimal separator is a
        /// point, and since commas also split tokens, "2*150, 80" gives 150, 150, 80.
        /// </summary>
        private List<double> ParseSpacings(string input)
        {
            var spacings = new List<double>();
            var parts = input.Split(new[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var part in parts)
            {
                if (part.Contains('*'))
                {
                    var repeatParts = part.Split('*');
                    // Exactly one '*' with an integer count is accepted: "3*200" expands to three
                    // entries of 200, while "2*3*4" or "1.5*200" makes the whole parse fail.
                    if (repeatParts.Length == 2 &&
                        int.TryParse(repeatParts[0].Trim(), out int repeatCount) &&
                        double.TryParse(repeatParts[1].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out double value) &&
                        repeatCount > 0 &&
                        value > 0)
                    {
                        for (int i = 0; i < repeatCount; i++)
                        {
                            spacings.Add(value);
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    if (double.TryParse(part.Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out double value) && value > 0)
                    {
                        spacings.Add(value);
                    }
                    else
                    {
                        return null;
                    }
                }
            }

            return spacings;
        }

        /// <summary>
        /// Collects positions to drop, then rebuilds both lists without them and replaces the
        /// caller's lists through ref; points must match parameters index for index. With three
        /// entries, SecondAndSecondToLast adds index 1 twice and removes only the middle; with two
        /// entries it adds 1 and 0 and removes both; FirstAndLast on one entry adds 0 twice and
        /// removes it. Empty lists give lastIndex -1, which matches nothing.
        /// </summary>
        private void ApplyExclusion(ref List<double> parameters, ref List<Point3d> points, ExcludeType exclude)
        {
            List<int> indicesToRemove = new List<int>();
            int lastIndex = parameters.Count - 1;

            switch (exclude)
            {
                case ExcludeType.First:
                    indicesToRemove.Add(0);
                    break;
                case ExcludeType.Last:
                    indicesToRemove.Add(lastIndex);
                    break;
                case ExcludeType.FirstAndLast:
                    indicesToRemove.Add(0);
                    indicesToRemove.Add(lastIndex);
                    break;
                case ExcludeType.Second:
                    // The second-based options need at least two entries, since index 1 would not
                    // exist otherwise.
                    if (parameters.Count > 1)
                        indicesToRemove.Add(1);
                    break;
                case ExcludeType.SecondToLast:
                    if (parameters.Count > 1)
                        indicesToRemove.Add(lastIndex - 1);
                    break;
                case ExcludeType.SecondAndSecondToLast:
                    if (parameters.Count > 1)
                    {
                        indicesToRemove.Add(1);
                        indicesToRemove.Add(lastIndex - 1);
                    }
                    break;
                case ExcludeType.None:
                default:
                    return;
            }

            if (indicesToRemove.Count == 0)
                return;

            List<double> newParams = new List<double>();
            List<Point3d> newPoints = new List<Point3d>();

            for (int i = 0; i < parameters.Count; i++)
            {
                // Contains tolerates repeated indices, so an entry listed twice is still removed
                // only once.
                if (!indicesToRemove.Contains(i))
                {
                    newParams.Add(parameters[i]);
                    newPoints.Add(points[i]);
                }
            }

            parameters = newParams;
            points = newPoints;
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.Comma_Curve_DividePlus;

        /// <summary>
        /// Grasshopper identifies saved instances of the component by this GUID, so it must stay
        /// fixed.
        /// </summary>
        public override Guid ComponentGuid => new Guid("8F688270-47F1-4C27-9DEE-BA364568A07B");

        public override GH_Exposure Exposure => GH_Exposure.tertiary;
    }
}

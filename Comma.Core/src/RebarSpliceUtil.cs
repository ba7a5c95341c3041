using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace Comma.Core
{
    public static class RebarSpliceUtil
    {
        /// <summary>
        /// Segment a rebar curve into pieces for splice assembly.
        ///
        /// First piece: [0, firstBarLength]. Piece k (k = 1..n): [firstBarLength - lapLength + (k-1)*step,
        /// firstBarLength + k*step], with the last piece ending at the exact curve end. Consecutive
        /// pieces overlap by lapLength.
        /// </summary>
        public static List<Curve> SpliceBar(Curve curve, double firstBarLength, double stockLength, double lapLength, double step)
        {
            var bars = new List<Curve>();
            // A curve of zero length returns an empty list.
            var total = curve.GetLength();
            if (total <= RhinoMath.ZeroTolerance) return bars;

            // Continuation pieces needed to cover everything past the first bar.
            var remaining = total - firstBarLength;
            // The 1e-9 keeps an exact multiple from adding an extra piece: remaining 24, step 12
            // gives n = 2, not 3.
            int n = remaining <= RhinoMath.ZeroTolerance
                ? 0
                : (int)Math.Ceiling(remaining / step - 1e-9);

            // Cut endpoints (along-curve distance): n cut points + the true end.
            var cuts = new List<double>();
            // Example: total 30, firstBarLength 12, step 10 gives n = 2, cuts 12, 22, 30.
            for (int k = 0; k < n; k++) cuts.Add(firstBarLength + k * step);
            cuts.Add(total);

            // Starts: zero (first bar) + n lapped starts for the following pieces.
            var starts = new List<double>();
            starts.Add(0.0);
            for (int k = 0; k < n; k++)
                starts.Add(firstBarLength - lapLength + k * step);

            for (int i = 0; i < starts.Count; i++)
            {
                // Starts and cuts are clamped to [0, total], so a first bar longer than the curve
                // still yields one piece ending at the curve end.
                double a = Math.Max(0.0, Math.Min(starts[i], total));
                double b = Math.Max(0.0, Math.Min(cuts[i], total));
                // Pieces shorter than zero tolerance are dropped, so the result can hold fewer
                // than n + 1 curves.
                if (b - a <= RhinoMath.ZeroTolerance) continue;

                if (curve.LengthParameter(a, out double t0) && curve.LengthParameter(b, out double t1))
                {
                    var trimmed = curve.Trim(new Interval(t0, t1));
                    if (trimmed != null && trimmed.IsValid) bars.Add(trimmed);
                }
            }

            return bars;
        }
    }
}

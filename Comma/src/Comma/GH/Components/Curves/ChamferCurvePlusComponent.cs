/*
 * Chamfers a curve at the segment corners nearest to each given parameter, replacing each corner
 * with a straight line. The curve is split into segments, and each joint gets a point and a
 * parameter on the whole curve. Each in-domain parameter snaps to its nearest joint. The two
 * neighbouring segments are measured back from that joint by the X and Y distances, and the line's
 * end points are projected onto the curve as a pair of parameters. Pairs that overlap are dropped.
 * The remaining parameters then bound the kept stretches of the curve, which are joined with the
 * chamfer lines.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;

namespace Comma.GH.Components.Curves
{
	public class ChamferCurvePlusComponent : GH_Component
	{
		#region Constructor

		public ChamferCurvePlusComponent()
			: base("Chamfer Curve Plus", "Chamfer+", "Chamfer a curve at multi parameters", "Comma", "Curve")
		{
		}

		#endregion

		#region Methods

		protected override void RegisterInputParams(GH_InputParamManager pManager)
		{
			pManager.AddCurveParameter("Curve", "C", "Curve to chamfer", GH_ParamAccess.item);
			pManager.AddNumberParameter("Parameter", "t", "Curve parameter to chamfer", GH_ParamAccess.list);
			pManager.AddNumberParameter("Distance X", "X", "Chamfer distance along the incoming segment", GH_ParamAccess.list);
			pManager.AddNumberParameter("Distance Y", "Y", "Chamfer distance along the outgoing segment. If omitted, Distance X is used for both.", GH_ParamAccess.list);
			pManager[3].Optional = true;
		}

		protected override void RegisterOutputParams(GH_OutputParamManager pManager)
		{
			pManager.AddCurveParameter("Curve", "C", "Chamfered curve", GH_ParamAccess.item);
			pManager.AddNumberParameter("Parameter", "t", "Parameter where the chamfer eventually occured", GH_ParamAccess.list);
		}

		protected override void SolveInstance(IGH_DataAccess DA)
		{
			Curve crv = null;
			List<double> ts = new List<double>();
			List<double> xs = new List<double>();
			List<double> ys = new List<double>();

			if (!DA.GetData(0, ref crv))
				return;

			if (!DA.GetDataList(1, ts))
				return;

			if (!DA.GetDataList(2, xs))
				return;

			DA.GetDataList(3, ys);

			// When Y is empty, it becomes a copy of X, so each chamfer is symmetric.
			if (ys.Count == 0)
				ys = new List<double>(xs);

			if (crv == null)
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Invalid curve.");
				return;
			}

			// A single X value is allowed because the modulo lookup further down sends every
			// parameter to index 0.
			if (xs.Count != 1 && xs.Count != ts.Count)
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "There should be an equal amount of parameters and X distances, or a single X distance.");
				DA.SetData(0, crv);
				return;
			}

			if (ys.Count != 1 && ys.Count != ts.Count)
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "There should be an equal amount of parameters and Y distances, or a single Y distance.");
				DA.SetData(0, crv);
				return;
			}

			var segments = crv.DuplicateSegments();
			if (segments == null || segments.Length == 0)
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Curve could not be segmented.");
				DA.SetData(0, crv);
				return;
			}

			// Nodes run from the curve start, through each joint between segments, to the curve
			// end, so there is always one more node than there are segments.
			var nodes = new List<Point3d> { segments[0].PointAtStart };
			var nodeTs = new List<double> { crv.Domain.T0 };

			for (int i = 0; i < segments.Length - 1; i++)
			{
				var seg = segments[i];
				nodes.Add(seg.PointAtEnd);

				var t = 0.0;
				// A segment's own parameters differ from the whole curve's, so each joint's curve
				// parameter is found by projecting the joint back onto the curve.
				crv.ClosestPoint(seg.PointAtEnd, out t);
				nodeTs.Add(t);
			}

			nodes.Add(segments[segments.Length - 1].PointAtEnd);
			nodeTs.Add(crv.Domain.T1);

			var validInputTs = new List<double>();
			for (int i = 0; i < ts.Count; i++)
			{
				if (ts[i] <= crv.Domain.Max && ts[i] >= crv.Domain.Min)
					validInputTs.Add(ts[i]);
				else
					AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "Parameter " + ts[i].ToString() + " out of curve domain.");
			}

			validInputTs.Sort();

			var sortedXs = new List<double>();
			var sortedYs = new List<double>();
			for (int i = 0; i < validInputTs.Count; i++)
			{
				// IndexOf returns the first match, so repeated input parameters all take the
				// distances of their first occurrence.
				var inputIndex = ts.IndexOf(validInputTs[i]);
				sortedXs.Add(xs[inputIndex % xs.Count]);
				sortedYs.Add(ys[inputIndex % ys.Count]);
			}

			var pts = validInputTs.ConvertAll(t => crv.PointAt(t));
			var chamferTs = new List<double>();
			var chamferCrvs = new List<Curve>();
			var nearestNodeTs = new List<double>();
			// The input parameters of the chamfers made, so that they stay aligned with chamferCrvs.
			var chamferInputTs = new List<double>();

			for (int j = 0; j < pts.Count; j++)
			{
				var chamferDistanceX = sortedXs[j];
				var chamferDistanceY = sortedYs[j];
				var inputT = validInputTs[j];

				var lengths = new List<double>();
				foreach (var nd in nodeTs)
					lengths.Add(Math.Abs(nd - inputT));

				// With node parameters {0,1,2,3} and t = 1.3, the gaps are {1.3,0.3,0.7,1.7}, so
				// minIndex is 1 and the chamfer uses segments 0 and 1.
				var minIndex = lengths.IndexOf(lengths.Min());
				var chamferPt = nodes[minIndex];

				Curve crvA;
				Curve crvB;
				// The first and last nodes pair the last segment with the first one, treating the
				// start and end as a single corner, as on a closed curve.
				if (minIndex == 0 || minIndex == nodes.Count - 1)
				{
					crvA = segments[segments.Length - 1];
					crvB = segments[0];
				}
				else
				{
					crvA = segments[minIndex - 1];
					crvB = segments[minIndex];
				}

				var tA = 0.0;
				var tB = 0.0;
				crvA.ClosestPoint(chamferPt, out tA);
				crvB.ClosestPoint(chamferPt, out tB);

				// trimA ends at the node and trimB starts there; reversing trimA makes both
				// measure their lengths outward from the corner.
				var trimA = crvA.Trim(crvA.Domain.T0, tA);
				var trimB = crvB.Trim(tB, crvB.Domain.T1);

				if (trimA == null || trimB == null)
				{
					AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "Chamfer failed at parameter " + inputT.ToString() + ".");
					continue;
				}

				trimA.Reverse();

				var lengthA = trimA.GetLength();
				var lengthB = trimB.GetLength();
				var actualChamferDistanceX = chamferDistanceX;
				var actualChamferDistanceY = chamferDistanceY;

				// A distance longer than the trimmed piece is clamped to its length, so the
				// chamfer ends at the far end of that segment.
				if (actualChamferDistanceX > lengthA)
				{
					actualChamferDistanceX = lengthA;
					AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "Distance X at parameter " + inputT.ToString() + " exceeds the available segment length and was clamped.");
				}

				if (actualChamferDistanceY > lengthB)
				{
					actualChamferDistanceY = lengthB;
					AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "Distance Y at parameter " + inputT.ToString() + " exceeds the available segment length and was clamped.");
				}

				var rA = 0.0;
				var rB = 0.0;
				// LengthParameter turns an arc length measured from each piece's start, which is
				// the corner, into a parameter on that piece.
				if (!trimA.LengthParameter(actualChamferDistanceX, out rA) || !trimB.LengthParameter(actualChamferDistanceY, out rB))
				{
					AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "Chamfer failed at parameter " + inputT.ToString() + ".");
					continue;
				}

				var chamferPtA = trimA.PointAt(rA);
				var chamferPtB = trimB.PointAt(rB);

				var chamferTA = 0.0;
				var chamferTB = 0.0;
				// Point A lies before the corner and point B after it, so a pair normally
				// increases; a corner at the curve's seam can instead yield a decreasing pair.
				crv.ClosestPoint(chamferPtA, out chamferTA);
				crv.ClosestPoint(chamferPtB, out chamferTB);
				chamferTs.Add(chamferTA);
				chamferTs.Add(chamferTB);
				chamferCrvs.Add(new LineCurve(chamferPtA, chamferPtB));
				nearestNodeTs.Add(nodeTs[minIndex]);
				chamferInputTs.Add(inputT);
			}

			var invalidOrder = false;
			if (chamferTs.Count % 2 != 0)
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Unexpected number of trimming parameters.");
			}
			else
			{
				for (int i = 0; i < chamferTs.Count; i += 2)
				{
					var t0 = chamferTs[i];
					var t1 = chamferTs[i + 1];
					if (t0 > t1)
					{
						invalidOrder = true;
						break;
					}
				}
			}

			// When a pair wraps across the seam, the scan starts at 0, and its previous index
			// wraps to the last value. This compares the wrapped pair with the chamfer before it.
			var scanStart = invalidOrder ? 0 : 2;
			var scanIndex = scanStart;
			while (chamferTs.Count >= 4 && scanIndex < chamferTs.Count)
			{
				var previousIndex = (scanIndex + chamferTs.Count - 1) % chamferTs.Count;
				var currentIndex = scanIndex % chamferTs.Count;

				var previousT = chamferTs[previousIndex];
				var currentT = chamferTs[currentIndex];

				// previousT ends one chamfer and currentT starts the next; if the end is past the
				// start, the two overlap and the later pair is removed.
				if (previousT <= currentT)
				{
					scanIndex += 2;
					continue;
				}

				// Each pair index corresponds to one entry in the line, node and input lists, which
				// hold only the chamfers made.
				var cIndex = scanIndex / 2;
				var nearestInputT = cIndex < chamferInputTs.Count ? chamferInputTs[cIndex] : double.NaN;

				// Removing at the same index twice drops both values of the pair, because the
				// second value shifts into that index.
				chamferTs.RemoveAt(currentIndex);
				chamferTs.RemoveAt(currentIndex);

				if (cIndex < chamferCrvs.Count)
					chamferCrvs.RemoveAt(cIndex);

				if (cIndex < nearestNodeTs.Count)
					nearestNodeTs.RemoveAt(cIndex);

				if (cIndex < chamferInputTs.Count)
				{
					AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "Overlapping chamfer at parameter " + nearestInputT.ToString() + " was removed.");
					chamferInputTs.RemoveAt(cIndex);
				}

				// Stepping back one pair rechecks the new neighbour after a removal, but never before
				// where the scan began.
				scanIndex = Math.Max(scanIndex - 2, scanStart);
			}

			invalidOrder = false;
			if (chamferTs.Count % 2 == 0)
			{
				for (int i = 0; i < chamferTs.Count; i += 2)
				{
					if (chamferTs[i] > chamferTs[i + 1])
					{
						invalidOrder = true;
						break;
					}
				}
			}

			// Without a wrapped pair, for pairs (1.5,2.5) on domain [0,4], adding the ends gives
			// 0,1.5,2.5,4, which keeps [0,1.5] and [2.5,4]. With a wrapped pair (3.8,0.2) plus
			// (0.5,1.5), sorting gives 0.2,0.5,1.5,3.8, which keeps [0.2,0.5] and [1.5,3.8].
			chamferTs.Sort();
			if (!invalidOrder)
			{
				chamferTs.Insert(0, crv.Domain.T0);
				chamferTs.Add(crv.Domain.T1);
			}

			var outputCurves = new List<Curve>();
			for (int i = 0; i + 1 < chamferTs.Count; i += 2)
			{
				var t0 = chamferTs[i];
				var t1 = chamferTs[i + 1];
				if (t0 >= t1)
					continue;

				var trimmedCrv = crv.Trim(t0, t1);
				if (trimmedCrv != null)
					outputCurves.Add(trimmedCrv);
			}

			// With no kept stretch, the original curve is returned. The parameter output always
			// carries the joint parameters of the chamfers made, not the chamfer ends.
			if (outputCurves.Count == 0)
			{
				DA.SetData(0, crv);
				DA.SetDataList(1, nearestNodeTs);
				return;
			}

			foreach (var chamferCrv in chamferCrvs)
				outputCurves.Add(chamferCrv);

			var joinedCrvs = Curve.JoinCurves(outputCurves, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
			// Anything other than exactly one joined curve is treated as failure, and the input
			// curve is passed through.
			if (joinedCrvs.Length != 1)
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Chamfers failed to join cleanly.");
				DA.SetData(0, crv);
				DA.SetDataList(1, nearestNodeTs);
				return;
			}

			DA.SetData(0, joinedCrvs[0]);
			DA.SetDataList(1, nearestNodeTs);
		}

		public override Guid ComponentGuid
		{
			get { return new Guid("95809426-4695-40bd-8a42-85655d924c26"); }
		}

		public override GH_Exposure Exposure
		{
			get { return GH_Exposure.tertiary; }
		}

		protected override Bitmap Icon
		{
			get { return Comma.GH.Components.Properties.Resources.Comma_Curve_ChamferPlus; }
        }

		#endregion
	}
}

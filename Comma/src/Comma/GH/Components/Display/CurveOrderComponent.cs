/*
 * Draws, for each branch of a curve tree, a polyline through the curve midpoints, arrow heads that
 * show list order, and numbered dots, and it has no outputs. SolveInstance rebuilds the cached
 * per-branch point lists and the bounding box on every solution. DrawViewportWires only reads that
 * cache, so the preview shows the latest solve. ClearData and RemovedFromDocument empty the same
 * cache so that stale geometry is not drawn.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Attributes;
using Comma.GH.Components.Properties;

namespace Comma.GH.Components.Display
{
    public class CurveOrderComponent : GH_Component
    {
        // Cache per-path geometry for fast redraw
        private readonly List<BranchDisplay> _branches = new List<BranchDisplay>();

        // Bounding box of all displayed points
        private BoundingBox _clipBox = BoundingBox.Empty;

        public CurveOrderComponent()
          : base("Curve Order", "CO", "Draw connecting lines and indices for lists of curves", "Comma", "Display") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "C", "Curves to display", GH_ParamAccess.tree);
            pManager.AddColourParameter("Color", "Col", "Display color", GH_ParamAccess.item, Color.Gray);

        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // No outputs – pure display component
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Both caches are reset before any early return, so a failed or empty input leaves
            // nothing to draw.
            _branches.Clear();
            _clipBox = BoundingBox.Empty;

            var tree = new GH_Structure<GH_Curve>();
            var col = Color.Gray;

            if (!DA.GetDataTree(0, out tree) || tree.DataCount == 0)
            { ExpirePreview(true); return; }

            if (!DA.GetData(1, ref col)) return;

            // Computed once per solve, because every branch shares the same colour.
            Color textColor = ContrastBW(col);

            for (int b = 0; b < tree.Branches.Count; b++)
            {
                var branch = tree.Branches[b];
                if (branch == null || branch.Count == 0) continue;

                // Collect curve mid points on this path
                var pts = new List<Point3d>(branch.Count);
                // Null or invalid curves are skipped, so the drawn index counts only usable
                // curves. With curves A, null, B, the labels read 0 for A and 1 for B.
                foreach (var goo in branch)
                {
                    var crv = goo?.Value;
                    if (crv == null || !crv.IsValid) continue;

                    // This is the middle of the parameter domain, not of the arc length. On
                    // unevenly parameterised curves the label can sit away from the length centre.
                    var t = crv.Domain.Mid;
                    var p = crv.PointAt(t);
                    pts.Add(p);
                    _clipBox.Union(p);
                }

                _branches.Add(new BranchDisplay
                {
                    Points = pts,
                    Color = col,
                    TextColor = textColor
                });
            }
        }

        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            base.DrawViewportWires(args);

            var d = args.Display;

            foreach (var br in _branches)
            {
                var pts = br.Points;
                if (pts == null || pts.Count == 0) continue;

                // Polyline connecting the points
                if (pts.Count > 1)
                    d.DrawPolyline(pts, br.Color, 2);

                // Arrow heads at segment mid-points
                if (pts.Count > 1)
                {
                    // Draws one arrow per segment, placed halfway and aimed from point i to point
                    // i+1, so the arrows follow increasing index. Coincident consecutive points
                    // give a tiny vector that cannot be unitized, so that segment is skipped.
                    for (int i = 0; i < pts.Count - 1; i++)
                    {
                        var a = pts[i];
                        var b = pts[i + 1];
                        var mid = (a + b) * 0.5;
                        var dir = b - a;
                        if (dir.IsTiny()) continue;
                        dir.Unitize();
                        d.DrawArrowHead(mid, dir, br.Color, 20, 0);
                    }

                }

                // Index labels
                for (int i = 0; i < pts.Count; i++)
                    d.DrawDot(pts[i], $"{i}", br.Color, br.TextColor);
            }
        }

        public override BoundingBox ClippingBox => _clipBox;


        private static Color ContrastBW(Color c)
        {
            // Weighted brightness of the display colour on a 0–255 scale. For the default gray
            // (128, 128, 128) luma is 128, which is not below 128, so the labels are black.
            double luma = 0.2126 * c.R + 0.7152 * c.G + 0.0722 * c.B;
            return luma < 128 ? Color.White : Color.Black;
        }

        public override void ClearData()
        {
            base.ClearData();
            _branches.Clear();
            _clipBox = BoundingBox.Empty;
        }

        public override void RemovedFromDocument(GH_Document document)
        {
            base.RemovedFromDocument(document);
            _branches.Clear();
            _clipBox = BoundingBox.Empty;
        }

        protected override Bitmap Icon => Resources.Comma_Grasshopper_Components_Display_CurveOrder;
        public override Guid ComponentGuid => new Guid("E1573B75-5298-48C6-BBE1-F63918B4B8FB");
        public override GH_Exposure Exposure => GH_Exposure.primary;

        private struct BranchDisplay
        {
            public List<Point3d> Points;
            public Color Color;
            public Color TextColor;
        }
    }
}

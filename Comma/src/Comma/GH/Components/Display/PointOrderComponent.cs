/*
 * Previews the order of points in each branch of a tree with a polyline, midpoint arrow heads and
 * index dots. SolveInstance rebuilds the cached branch list and clipping box from the points.
 * DrawViewportWires draws only from that cache, so drawing never reads inputs. ClearData and
 * RemovedFromDocument empty the cache so a cleared or deleted component shows nothing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

using Rhino.Geometry;

namespace Comma.GH.Components.Display
{
    /// <summary>
    /// Same preview as the geometry order component, except that the input is points, so no anchor
    /// lookup is needed and only null items are skipped.
    /// </summary>
    public class PointOrderComponent : GH_Component
    {
        /// <summary>
        /// Holds one branch's points and colours between the solve and later redraws; the colours
        /// are the same for every branch.
        /// </summary>
        private struct BranchDisplay
        {
            public List<Point3d> Points;
            public Color Color;
            public Color TextColor;
        }

        private readonly List<BranchDisplay> _branches = new List<BranchDisplay>();
        /// <summary>
        /// Unioned with every kept point so the viewport's clipping range takes in all drawn
        /// points.
        /// </summary>
        private BoundingBox _clipBox = BoundingBox.Empty;

        public PointOrderComponent()
          : base(
            "Point Order",
            "PO",
            "Draw connecting lines and indices for lists of points",
            "Comma",
            "Display")
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPointParameter(
                "Points",
                "P",
                "Points to display",
                GH_ParamAccess.tree);

            pManager.AddColourParameter(
                "Color",
                "Col",
                "Display color",
                GH_ParamAccess.item,
                Color.Gray);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager) { }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Clearing first means each solve replaces the preview instead of adding to the
            // previous one.
            _branches.Clear();
            _clipBox = BoundingBox.Empty;

            var tree = new GH_Structure<GH_Point>();
            Color displayColor = Color.Gray;

            // No points, or a tree whose branches are all empty, ends the solve with an empty
            // cache and asks for a redraw so the old preview is removed.
            if (!DA.GetDataTree(0, out tree) || tree.DataCount == 0)
            {
                ExpirePreview(true);
                return;
            }

            // Unlike the geometry order component, a colour that fails to read stops the solve
            // here, leaving the cache empty and nothing drawn.
            if (!DA.GetData(1, ref displayColor))
                return;

            Color textColor = ContrastBW(displayColor);

            for (int bi = 0; bi < tree.Branches.Count; bi++)
            {
                var branch = tree.Branches[bi];
                // Null or empty branches are left out. Null items are skipped, so dot numbers count
                // only the points that were kept and can differ from the item indices.
                if (branch == null || branch.Count == 0) continue;

                var pts = new List<Point3d>(branch.Count);

                foreach (var goo in branch)
                {
                    if (goo == null) continue;
                    var pt = goo.Value;
                    pts.Add(pt);
                    _clipBox.Union(pt);
                }

                // Unlike an empty branch, a branch whose items are all null is still added with no
                // points, and drawing then skips it.
                _branches.Add(new BranchDisplay
                {
                    Points = pts,
                    Color = displayColor,
                    TextColor = textColor
                });
            }
        }

        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            base.DrawViewportWires(args);

            foreach (var branch in _branches)
            {
                var pts = branch.Points;
                if (pts == null || pts.Count == 0) continue;

                if (pts.Count > 1)
                {
                    args.Display.DrawPolyline(
                        pts,
                        branch.Color,
                        2);
                }

                if (pts.Count > 1)
                {
                    for (int i = 0; i < pts.Count - 1; i++)
                    {
                        var from = pts[i];
                        var to = pts[i + 1];

                        // Midpoint and direction for the arrow head. Repeated points give a
                        // near-zero direction that cannot be unitized, so that segment gets no
                        // arrow.
                        var mid = (from + to) / 2.0;
                        var dir = to - from;
                        if (dir.IsTiny()) continue;

                        dir.Unitize();

                        args.Display.DrawArrowHead(
                            mid,
                            dir,
                            branch.Color,
                            20,
                            0);
                    }
                }

                // Each dot is labelled 0, 1, 2 and so on, in the branch colour with the
                // contrasting text colour.
                for (int i = 0; i < pts.Count; i++)
                {
                    args.Display.DrawDot(
                        pts[i],
                        i.ToString(),
                        branch.Color,
                        branch.TextColor);
                }
            }
        }

        public override BoundingBox ClippingBox => _clipBox;

        private static Color Opposite(Color c)
        {
            return Color.FromArgb(255, 255 - c.R, 255 - c.G, 255 - c.B);
        }

        /// <summary>
        /// Weights the 0 to 255 channels with Rec. 709 factors; luminance at or above 128 gives
        /// black text, otherwise white. Example: blue (0,0,255) gives about 18 and white text,
        /// while yellow (255,255,0) gives about 237 and black text.
        /// </summary>
        private static Color ContrastBW(Color c)
        {
            double lum = 0.2126 * c.R + 0.7152 * c.G + 0.0722 * c.B;
            return lum >= 128.0 ? Color.Black : Color.White;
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

        protected override Bitmap Icon => Properties.Resources.Comma_Grasshopper_Components_Display_PointOrder;
        public override Guid ComponentGuid => new Guid("935553E8-FDB9-4C03-886E-F4640D42E9D1");
        public override GH_Exposure Exposure => GH_Exposure.primary;
    }
}

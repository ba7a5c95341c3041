/*
 * Previews the order of geometry in each branch of a tree by drawing a polyline through one anchor
 * point per item, arrow heads showing direction, and numbered dots. SolveInstance collects the
 * anchor points into the cached branch list and grows the clipping box, and DrawViewportWires
 * later draws from that cache. The cache is rebuilt on every solve and emptied by ClearData and
 * RemovedFromDocument, so no stale preview remains.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

using Rhino.Geometry;

using Comma.Core;

namespace Comma.GH.Components.Display
{
    public class GeometryOrderComponent : GH_Component
    {
        /// <summary>
        /// Per-branch drawing data cached between solving and drawing; every branch gets the same
        /// colours.
        /// </summary>
        private struct BranchDisplay
        {
            public List<Point3d> Points;
            public Color Color;
            public Color TextColor;
        }

        private readonly List<BranchDisplay> _branches = new List<BranchDisplay>();
        /// <summary>
        /// Grown by every anchor point so the viewport's clipping range takes in all drawn points.
        /// </summary>
        private BoundingBox _clipBox = BoundingBox.Empty;

        public GeometryOrderComponent()
          : base("Geometry Order", "GO", "Draw connecting lines and indices for ordered geometries", "Comma", "Display") { }

        protected override void RegisterInputParams(GH_InputParamManager p)
        {
            p.AddGeometryParameter("Geometries", "G", "Geometries to display order", GH_ParamAccess.tree);
            p.AddColourParameter("Color", "Col", "Display color", GH_ParamAccess.item, Color.Gray);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager p) { }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            _branches.Clear();
            _clipBox = BoundingBox.Empty;

            GH_Structure<IGH_GeometricGoo> tree;
            Color displayColor = Color.Gray;

            // A missing or empty tree leaves the cache cleared and requests a preview redraw so
            // earlier lines disappear.
            if (!DA.GetDataTree(0, out tree) || tree.DataCount == 0)
            {
                ExpirePreview(true);
                return;
            }

            // The result of reading the colour is not checked, so the gray default stays if no
            // colour arrives.
            DA.GetData(1, ref displayColor);
            Color textColor = ContrastBW(displayColor);

            for (int bi = 0; bi < tree.Branches.Count; bi++)
            {
                var branch = tree.Branches[bi];
                if (branch == null || branch.Count == 0) continue;

                var pts = new List<Point3d>(branch.Count);

                for (int i = 0; i < branch.Count; i++)
                {
                    Point3d ap;
                    // Items without an anchor point are reported and left out, so dot numbers
                    // count only kept items and can differ from item indices.
                    if (!GeometryAnchor.TryGetAnchorPoint(branch[i], out ap))
                    {
                        AddRuntimeMessage(
                            GH_RuntimeMessageLevel.Warning,
                            $"Branch {bi}, item {i} has no valid anchor point.");
                        continue;
                    }

                    pts.Add(ap);
                    _clipBox.Union(ap);
                }

                if (pts.Count == 0) continue;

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

                // One arrow head per segment sits at its midpoint, pointing toward the next point.
                // Coincident points give a tiny vector that cannot be unitized, so that segment
                // gets no arrow.
                for (int i = 0; i < pts.Count - 1; i++)
                {
                    var dir = (pts[i + 1] - pts[i]);
                    if (dir.IsTiny()) continue;

                    dir.Unitize();
                    var mid = (pts[i] + pts[i + 1]) * 0.5;

                    args.Display.DrawArrowHead(
                        mid,
                        dir,
                        branch.Color,
                        20,
                        0);
                }

                for (int i = 0; i < pts.Count; i++)
                {
                    // Each dot shows the point's position within the kept points, starting at 0.
                    args.Display.DrawDot(
                        pts[i],
                        i.ToString(),
                        branch.Color,
                        branch.TextColor);
                }
            }
        }

        public override BoundingBox ClippingBox => _clipBox;

        protected override Bitmap Icon => Properties.Resources.Comma_Display_GeometryOrder;
        public override Guid ComponentGuid => new Guid("F1E5A4C6-9A7D-4D9C-9F92-6B8F2D9C1A10");
        public override GH_Exposure Exposure => GH_Exposure.primary;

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

        /// <summary>
        /// Picks black or white text by the weighted luminance of the dot colour. Default gray
        /// (128,128,128) gives 128 and black text; pure red gives about 54 and white text.
        /// </summary>
        private static Color ContrastBW(Color c)
        {
            double lum = 0.2126 * c.R + 0.7152 * c.G + 0.0722 * c.B;
            return lum >= 128.0 ? Color.Black : Color.White;
        }
    }
}

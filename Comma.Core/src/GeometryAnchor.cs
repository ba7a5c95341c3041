/*
 * Reduces any Grasshopper geometric wrapper to one representative point and reports whether one
 * was found. GH_Point values are read directly. Anything else is unwrapped to RhinoCommon geometry
 * and matched by type: a curve gives its midpoint and a surface its bounding-box center. An
 * extrusion, brep or mesh gives its area centroid, or its bounding-box center if that fails.
 * Unmatched or invalid geometry falls back to the wrapper's own bounding box.
 */
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Rhino.Runtime;

namespace Comma.Core
{
    /// <summary>
    /// Anchor point extraction from IGH_GeometricGoo wrappers.
    /// </summary>
    public static class GeometryAnchor
    {
        public static bool TryGetAnchorPoint(IGH_GeometricGoo goo, out Point3d anchor)
        {
            // Set first so the early false returns hand back Unset rather than a stale point.
            anchor = Point3d.Unset;
            if (goo == null || !goo.IsValid)
                return false;

            if (goo is GH_Point ghPoint && ghPoint.IsValid)
            {
                anchor = ghPoint.Value;
                return true;
            }

            object geo;
            try
            {
                // A throw here counts as "no anchor" instead of escaping to the caller.
                geo = goo.ScriptVariable();
            }
            catch
            {
                return false;
            }

            switch (geo)
            {
                case Point p:
                    anchor = p.Location;
                    return true;
                case Curve curve when curve.IsValid:
                    // The point halfway along the arc length. If that is not valid, the middle of
                    // the parameter domain is used instead, e.g. domain [0, 10] gives t = 5.
                    anchor = curve.PointAtNormalizedLength(0.5);
                    if (!anchor.IsValid)
                        anchor = curve.PointAt(curve.Domain.Mid);
                    return true;
                // An extrusion is also a surface, so it is matched before the surface case.
                case Extrusion extrusion when extrusion.IsValid:
                    return TryAreaCentroid(extrusion, out anchor) || TryBBoxCenter(extrusion, out anchor);
                case Surface surface when surface.IsValid:
                    // Surfaces use the box center, not a computed centroid.
                    anchor = surface.GetBoundingBox(true).Center;
                    return true;
                case Brep brep when brep.IsValid:
                    return TryAreaCentroid(brep, out anchor) || TryBBoxCenter(brep, out anchor);
                case Mesh mesh when mesh.IsValid:
                    return TryAreaCentroid(mesh, out anchor) || TryBBoxCenter(mesh, out anchor);
            }

            // Reached for types with no case above, and for matched types whose IsValid guard
            // failed.
            try
            {
                var bbox = goo.Boundingbox;
                if (bbox.IsValid)
                {
                    anchor = bbox.Center;
                    return true;
                }
            }
            catch
            {
            }

            return false;
        }

        private static bool TryBBoxCenter(GeometryBase geo, out Point3d pt)
        {
            pt = geo.GetBoundingBox(true).Center;
            return pt.IsValid;
        }

        private static bool TryAreaCentroid(Brep brep, out Point3d pt)
        {
            pt = Point3d.Unset;
            // A null result means no properties were computed, so the caller falls back to the
            // bounding-box center.
            var amp = AreaMassProperties.Compute(brep);
            if (amp == null)
                return false;
            pt = amp.Centroid;
            // Point3d is a struct, so the centroid is already copied out before the native object
            // is released.
            amp.Dispose();
            return pt.IsValid;
        }

        private static bool TryAreaCentroid(Extrusion ext, out Point3d pt)
        {
            pt = Point3d.Unset;
            var amp = AreaMassProperties.Compute(ext);
            if (amp == null)
                return false;
            pt = amp.Centroid;
            amp.Dispose();
            return pt.IsValid;
        }

        private static bool TryAreaCentroid(Mesh mesh, out Point3d pt)
        {
            pt = Point3d.Unset;
            var amp = AreaMassProperties.Compute(mesh);
            if (amp == null)
                return false;
            pt = amp.Centroid;
            amp.Dispose();
            return pt.IsValid;
        }
    }
}

/*
 * Reorients a list of surfaces so that their frame axes and normals match a guide surface as
 * closely as possible, then reparameterizes each one onto [0,1] in both directions. The guide's
 * frame at its domain center is read once. For every input, a working copy is made, falling back
 * to a brep face's underlying surface, and it is converted to NURBS when needed. Up to eight
 * transpose/reverse combinations are then tried on throwaway copies and scored against the guide
 * frame, and only the winning flags are applied to the working copy. Inputs that fail are skipped
 * with a warning, so there can be fewer outputs than inputs.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino.DocObjects;

namespace Comma.GH.Components.Surfaces
{
    /// <summary>
    /// Unify surfaces' UV orientation based on a guide surface.
    /// For each input surface the component tries several deterministic transformations
    /// (transpose, reverse U, reverse V, and combinations) and picks the transformation
    /// that best aligns the surface's local directions with the guide surface. The
    /// resulting surfaces have normalized domains on each direction.
    /// </summary>
    public class UnifyUvComponent : GH_Component
    {
        public UnifyUvComponent()
            : base("Unify UVs", "UnifyUv", "Unify surfaces UVs based on a guide surface", "Comma", "Surface")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager p)
        {
            p.AddSurfaceParameter("Guide", "G", "Guide surface to define UV orientation and domain", GH_ParamAccess.item);
            p.AddSurfaceParameter("Surfaces", "S", "Surfaces to unify (list)", GH_ParamAccess.list);
            p.AddBooleanParameter("Shrink", "Sh", "Shrink surfaces to trimmed domain when possible", GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager p)
        {
            p.AddSurfaceParameter("Surfaces", "S", "Unified surfaces", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Surface guide = null;
            var inputs = new List<Surface>();
            bool shrink = false;

            // A missing guide or surface list ends the solve with no output set; Shrink stays
            // false when unconnected.
            if (!DA.GetData(0, ref guide)) return;
            if (!DA.GetDataList(1, inputs)) return;
            DA.GetData(2, ref shrink);

            if (guide == null || !guide.IsValid)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid guide surface.");
                return;
            }

            if (!guide.IsValid)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Guide surface is invalid.");
                return;
            }

            // Compute guide frame at domain center for orientation reference
            Vector3d guideX = Vector3d.Unset;
            // Both axes stay Unset when the guide frame can't be evaluated; the orientation search
            // below then does not run, and inputs are only duplicated and normalized.
            Vector3d guideY = Vector3d.Unset;
            try
            {
                Interval guideDomU = guide.Domain(0);
                Interval guideDomV = guide.Domain(1);
                // This is the domain midpoint, e.g. a domain of [2, 10] gives 6, so the frame is
                // sampled at the parametric center.
                double guideU = 0.5 * (guideDomU.T0 + guideDomU.T1);
                double guideV = 0.5 * (guideDomV.T0 + guideDomV.T1);
                Plane gf;
                if (guide.FrameAt(guideU, guideV, out gf))
                {
                    guideX = gf.XAxis;
                    guideY = gf.YAxis;
                    // Unit length turns each dot product in the scoring below into a cosine
                    // bounded to [-1, 1].
                    guideX.Unitize();
                    guideY.Unitize();
                }
                else
                {
                    this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Could not get guide surface frame; orientation defaults will be used.");
                }
            }
            catch
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Could not get guide surface frame; orientation defaults will be used.");
            }

            var outputs = new List<Surface>();

            foreach (var s in inputs)
            {
                if (s == null || !s.IsValid)
                {
                    this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "One of the input surfaces is null or invalid; skipped.");
                    continue;
                }

                // Create a working copy
                Surface working = null;
                Brep brepForTrim = null;
                BrepFace brepFace = null;
                try
                {
                    // Every change below works on this copy or on objects derived from it rather
                    // than on s.
                    working = s.Duplicate() as Surface;
                }
                catch
                {
                    working = null;
                }

                // If duplication failed, try going through a brep face's underlying surface
                if (working == null || !working.IsValid)
                {
                    try
                    {
                        // brepForTrim is kept until the end of this iteration because brepFace,
                        // which the Shrink step reads, belongs to it.
                        brepForTrim = Brep.CreateFromSurface(s);
                        if (brepForTrim != null && brepForTrim.Faces.Count > 0)
                        {
                            brepFace = brepForTrim.Faces[0];
                            working = brepFace.UnderlyingSurface()?.Duplicate() as Surface;
                        }
                    }
                    catch
                    {
                        // ignore, handled below
                    }
                }

                if (working == null || !working.IsValid)
                {
                    this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to duplicate an input surface; skipped.");
                    brepForTrim?.Dispose();
                    continue;
                }

                // Ensure we can transpose and reverse — use NurbsSurface operations
                var nurbs = working as NurbsSurface;
                // converted is true when working is already NURBS or when the conversion below
                // succeeds; it decides whether transpose combinations are tried.
                bool converted = nurbs != null;
                if (nurbs == null)
                {
                    try
                    {
                        nurbs = working.ToNurbsSurface();
                        converted = nurbs != null;
                        if (converted)
                        {
                            // The conversion result replaces the working copy, so nurbs and
                            // working refer to the same object from here on.
                            working?.Dispose();
                            working = nurbs;
                        }
                    }
                    catch (Exception ex)
                    {
                        this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "NURBS conversion failed: " + ex.Message);
                        nurbs = null;
                        converted = false;
                    }
                }

                // The domains are read after the conversion, so the center frame is taken on the
                // surface that will actually be transformed.
                var dom0 = working.Domain(0);
                var dom1 = working.Domain(1);

                // compute reference frame on working
                bool gotFrame = false;
                Plane wf = Plane.Unset;
                // This samples the frame at the parametric center of the working surface; without
                // it, or without a guide frame, the whole combination search is skipped.
                try { gotFrame = working.FrameAt(0.5 * (dom0.T0 + dom0.T1), 0.5 * (dom1.T0 + dom1.T1), out wf); }
                catch { gotFrame = false; }

                // If guide frame present, compute best transformation by trying combinations
                if (gotFrame && guideX.IsValid && guideY.IsValid)
                {
                    // Determine best transformation
                    // The normal is taken from the guide frame, not from the working surface, so
                    // the third score term rewards candidates whose normal points the same way as
                    // the guide's.
                    Vector3d gZ = Vector3d.CrossProduct(guideX, guideY); gZ.Unitize();

                    // try combos: transpose (0/1), reverse U (0/1), reverse V (0/1)
                    double bestScore = double.MinValue;
                    bool bestReverseU = false, bestReverseV = false, bestTranspose = false;
                    // With maxTry at 4, comb only takes values 0 to 3, so the transpose bit is
                    // never set. With 8, comb covers every on/off mix of the three operations,
                    // e.g. comb 5 is transpose plus reverse U.
                    int maxTry = converted ? 8 : 4; // no transpose combos if NURBS conversion failed

                    for (int comb = 0; comb < maxTry; comb++)
                    {
                        bool tr = (comb & 4) != 0; // transpose bit
                        bool reverseV = (comb & 2) != 0; // reverse V (index 1)
                        bool reverseU = (comb & 1) != 0; // reverse U (index 0)

                        // Each combination starts from a fresh duplicate of working and is
                        // disposed when its iteration ends; only the flags of the best one survive
                        // the loop.
                        Surface candidate = working.Duplicate() as Surface;
                        if (candidate == null || !candidate.IsValid) continue;

                        // apply transpose if requested
                        if (tr)
                        {
                            // If the transpose fails, this combination is skipped rather than
                            // scored as an untransposed surface under the transpose flag.
                            if (candidate is NurbsSurface cns)
                            {
                                try
                                {
                                    var transposed = cns.Transpose();
                                    if (transposed != null)
                                    {
                                        candidate?.Dispose();
                                        candidate = transposed;
                                    }
                                    else { candidate?.Dispose(); continue; }
                                }
                                catch { candidate?.Dispose(); continue; }
                            }
                            else
                            {
                                // fallback: convert and transpose
                                try
                                {
                                    var tmp = candidate.ToNurbsSurface();
                                    if (tmp != null)
                                    {
                                        candidate?.Dispose();
                                        var t = tmp.Transpose();
                                        if (t != null) candidate = t; else { candidate?.Dispose(); continue; }
                                    }
                                    else { candidate?.Dispose(); continue; }
                                }
                                catch { candidate?.Dispose(); continue; }
                            }
                        }

                        // apply reversals
                        try
                        {
                            // Reversals run after the transpose, U before V, so the flags describe
                            // operations on the already swapped parameters; the final application
                            // below uses the same order.
                            if (reverseU)
                            {
                                var r = candidate.Reverse(0);
                                if (r != null) { candidate?.Dispose(); candidate = r; }
                                else { candidate?.Dispose(); continue; }
                            }
                            if (reverseV)
                            {
                                var r2 = candidate.Reverse(1);
                                if (r2 != null) { candidate?.Dispose(); candidate = r2; }
                                else { candidate?.Dispose(); continue; }
                            }
                        }
                        catch { candidate?.Dispose(); continue; }

                        // get frame at domain center of candidate
                        var d0 = candidate.Domain(0);
                        var d1 = candidate.Domain(1);
                        double u = 0.5 * (d0.T0 + d0.T1);
                        double v = 0.5 * (d1.T0 + d1.T1);
                        Plane cf = Plane.Unset;
                        try { candidate.FrameAt(u, v, out cf); }
                        catch { candidate?.Dispose(); continue; }

                        // A candidate is scored only when the plane it produced is valid; the
                        // return value of FrameAt is not used.
                        if (!cf.IsValid) { candidate?.Dispose(); continue; }

                        Vector3d cX = cf.XAxis; cX.Unitize();
                        Vector3d cY = cf.YAxis; cY.Unitize();
                        // The candidate normal is built from its own X and Y axes, the same way gZ
                        // is built from the guide axes, so both follow the same handedness.
                        Vector3d cZ = Vector3d.CrossProduct(cX, cY); cZ.Unitize();

                        double d1score = cX * guideX;
                        double d2score = cY * guideY;
                        double d3score = cZ * gZ;

                        // The score ranges from -3 to 3: a candidate matching the guide frame
                        // scores 3, while one whose X axis is flipped and whose Y matches scores
                        // -1 + 1 - 1 = -1, since its normal flips too.
                        double score = d1score + d2score + d3score;

                        // The strict comparison keeps the earliest combination on a tie, and
                        // starting bestScore at double.MinValue lets the first scored candidate
                        // always win its comparison.
                        if (score > bestScore)
                        {
                            bestScore = score;
                            bestReverseU = reverseU;
                            bestReverseV = reverseV;
                            bestTranspose = tr;
                        }

                        candidate.Dispose();
                    }

                    // apply best transformation to working
                    try
                    {
                        // If every candidate was skipped, all three flags remain false and working
                        // is left unchanged.
                        if (bestTranspose && nurbs != null)
                        {
                            // The transpose starts from nurbs, the converted or original NURBS
                            // copy, so it is applied before any reversal changes working.
                            var ts = nurbs.Transpose();
                            if (ts != null) { working?.Dispose(); working = ts; }
                        }

                        // A null result from Reverse keeps the previous surface instead of
                        // aborting, and an exception leaves in place whatever steps already
                        // succeeded.
                        if (bestReverseU)
                        {
                            var r = working.Reverse(0);
                            if (r != null) { working?.Dispose(); working = r; }
                        }

                        if (bestReverseV)
                        {
                            var r2 = working.Reverse(1);
                            if (r2 != null) { working?.Dispose(); working = r2; }
                        }
                    }
                    catch
                    {
                        // ignore - keep best-effort result
                    }
                }

                // Normalize domains to [0,1]
                try
                {
                    // Only the parameterization changes, not the shape: a U domain of [0, 37.5]
                    // becomes [0, 1], so U = 0.5 now names the point that was at 18.75.
                    working.SetDomain(0, new Interval(0.0, 1.0));
                    working.SetDomain(1, new Interval(0.0, 1.0));
                }
                catch
                {
                    // keep the current domains
                }

                // brepFace is set only on the brep fallback path, so Shrink affects only inputs
                // whose plain duplication failed; the output then becomes a fresh copy of that
                // face's underlying surface.
                if (shrink && brepFace != null)
                {
                    // if shrink requested and a brep face was built, use a copy of its underlying surface
                    try
                    {
                        var unt = brepFace.UnderlyingSurface();
                        if (unt != null)
                        {
                            working.Dispose();
                            working = unt.Duplicate() as Surface;
                        }
                    }
                    catch { }
                }

                // Skipped inputs add nothing here, so output indices line up with input indices
                // only when no surface was skipped.
                outputs.Add(working);
                brepForTrim?.Dispose();
            }

            DA.SetDataList(0, outputs);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return Properties.Resources.Comma_Surface_UnifyUv; }
        }

        public override Guid ComponentGuid
        {
            // Grasshopper keys saved definitions to this value, so it must not change.
            get { return new Guid("7A8B9CDE-0123-4F5A-9B8C-0D1E2F3A4B5C"); }
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.primary; }
        }
    }
}

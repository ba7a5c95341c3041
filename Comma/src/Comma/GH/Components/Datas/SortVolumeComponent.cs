using System;
using System.Collections.Generic;
using System.Drawing;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

using Rhino.Geometry;
using Rhino.Collections;

using Comma.GH.Components.Properties;

namespace Comma.GH.Components.Datas
{
    /// <summary>
    /// SortVolumeComponent
    /// ------------------------------------------------------------------
    /// - Grasshopper Geometry parameters map to IGH_GeometricGoo.
    /// - Converts each item to a scripting-level Rhino geometry using ScriptVariable().
    /// - Computes volume for Brep / Mesh / Extrusion / Surface via VolumeMassProperties.
    /// - Items without a positive volume are skipped with a warning.
    /// - Sorts by volume ascending.
    /// - Outputs both sorted geometry goo list and original indices.
    ///
    /// Inputs:
    ///   Geometries : IList<IGH_GeometricGoo>  (any geometry goo supported by ScriptVariable)
    ///
    /// Outputs:
    ///   Geometries : IList<IGH_GeometricGoo>  (sorted by volume, ascending)
    ///   Indices    : IList<int>               (original indices used for sorting)
    /// </summary>
    public class SortVolumeComponent : GH_Component
    {
        /// <summary>
        /// Sorts solids and surfaces by volume ascending; items with no usable volume are left out
        /// of both outputs.
        /// </summary>
        public SortVolumeComponent()
            : base(
                  name: "Sort Volume",                        // Name (shown on canvas)
                  nickname: "SVol",                           // Nickname (palette/Alt+click)
                  description: "Sort geometries by volume",   // Tooltip text
                  category: "Comma",                          // Ribbon tab group
                  subCategory: "Data")                        // Ribbon panel
        {
        }

        // ---------------------------------------------------------------------
        // Parameter registration
        // ---------------------------------------------------------------------

        protected override void RegisterInputParams(GH_InputParamManager p)
        {
            p.AddGeometryParameter(
                name: "Geometries",
                nickname: "G",
                description: "Geometries to sort",
                access: GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager p)
        {
            p.AddGeometryParameter(
                name: "Geometries",
                nickname: "G",
                description: "Sorted geometries",
                access: GH_ParamAccess.list);

            p.AddIntegerParameter(
                name: "Indices",
                nickname: "I",
                description: "Index map",
                access: GH_ParamAccess.list);
        }

        // ---------------------------------------------------------------------
        // Solver
        // ---------------------------------------------------------------------

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Input list (may be empty or contain nulls)
            List<IGH_GeometricGoo> items = new List<IGH_GeometricGoo>();
            if (!DA.GetDataList(0, items))
                return;

            // Original indices of the items that are kept
            RhinoList<int> indices = new RhinoList<int>(items.Count);

            // Sort keys, one per kept item
            double[] volumes = new double[items.Count];
            int count = 0;

            for (int i = 0; i < items.Count; i++)
            {
                IGH_GeometricGoo goo = items[i];
                if (goo == null || !goo.IsValid)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                        string.Format("Item #{0} is null or invalid; skipped.", i));
                    continue;
                }

                // ScriptVariable is guarded because a failure on one item would otherwise stop the
                // whole solve.
                object? sv;
                try
                {
                    sv = goo.ScriptVariable();
                }
                catch
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                        string.Format("Item #{0} could not be inspected; skipped.", i));
                    continue;
                }

                VolumeMassProperties? vmp = null;
                Brep? tmpBrep = null;

                try
                {
                    // Extrusion is tested after Brep and Mesh but before Surface, so it is
                    // computed as an extrusion rather than as a surface.
                    switch (sv)
                    {
                        case Brep b:
                            if (b.IsValid)
                                vmp = VolumeMassProperties.Compute(b);
                            break;

                        case Mesh m:
                            if (m.IsValid)
                                vmp = VolumeMassProperties.Compute(m);
                            break;

                        case Extrusion e:
                            if (e.IsValid)
                                vmp = VolumeMassProperties.Compute(e);
                            break;

                        case Surface s:
                            if (s.IsValid)
                            {
                                // A surface is wrapped in a temporary brep to compute volume; it
                                // is disposed on both the skip and success paths.
                                tmpBrep = Brep.CreateFromSurface(s);
                                if (tmpBrep != null)
                                    vmp = VolumeMassProperties.Compute(tmpBrep);
                            }
                            break;

                        default:
                            // Unsupported types (e.g. points, curves, text, blocks).
                            break;
                    }
                }
                catch
                {
                    // Treated as no computable volume below.
                }

                // Covers unsupported types, invalid geometry, failed computation and thrown
                // exceptions alike.
                if (vmp == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                        string.Format("Item #{0} has no computable volume; skipped.", i));
                    tmpBrep?.Dispose();
                    continue;
                }

                // Abs is taken so that a reversed orientation giving negative volume still sorts
                // by size.
                double vol = Math.Abs(vmp.Volume);
                vmp.Dispose();
                tmpBrep?.Dispose();

                if (double.IsNaN(vol) || double.IsInfinity(vol) || vol <= 0.0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                        string.Format("Item #{0} has non-positive volume; skipped.", i));
                    continue;
                }

                indices.Add(i);
                volumes[count++] = vol;
            }

            if (count == 0)
            {
                DA.SetDataList(0, new List<IGH_GeometricGoo>());
                DA.SetDataList(1, new List<int>());
                return;
            }

            // RhinoList.Sort(double[]) needs one key per list item
            if (count < volumes.Length)
                Array.Resize(ref volumes, count);

            // Sorts indices by their paired volume, so indices[k] holds the original position of
            // the k-th smallest item.
            indices.Sort(volumes);

            // Rebuild sorted item list using final permutation indices
            var sortedItems = new List<IGH_GeometricGoo>(count);
            foreach (int i in indices)
                sortedItems.Add(items[i]);

            // Set outputs
            DA.SetDataList(0, sortedItems);
            // Indices refer to positions in the original input, including skipped items, not to
            // the filtered list.
            DA.SetDataList(1, indices);
        }

        // ---------------------------------------------------------------------
        // GH metadata
        // ---------------------------------------------------------------------

        protected override Bitmap Icon => Resources.Comma_Data_SortVolumn;

        public override Guid ComponentGuid => new Guid("4F7E9D21-2B3C-4FA1-8E2B-0123456789AB");

        public override GH_Exposure Exposure => GH_Exposure.tertiary;
    }
}

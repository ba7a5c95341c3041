using System;
using System.Collections.Generic;
using System.Drawing;

using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino.Collections;
using Comma.GH.Components.Properties;

namespace Comma.GH.Components.Datas
{
    /// <summary>
    /// SortLengthComponent
    /// ------------------------------------------------------------------
    /// - Grasshopper Curve parameters map to Rhino.Geometry.Curve.
    /// - Computes curve length via Curve.GetLength(), sorts ascending.
    /// - Null, invalid and zero-length curves are skipped with a warning.
    /// - Outputs both the sorted curves and their original indices.
    /// 
    /// Inputs
    ///   Curves : IList<Curve>
    ///
    /// Outputs
    ///   Curves   : IList<Curve>  (sorted by length, ascending)
    ///   Indices  : IList<int>    (original indices used for sorting)
    /// </summary>
    public class SortLengthComponent : GH_Component
    {
        /// <summary>
        /// Sorts curves by length ascending; unusable curves are left out of both outputs.
        /// </summary>
        public SortLengthComponent()
            : base(
                  name: "Sort Length",                  // Name (shown on canvas)
                  nickname: "SLn",                      // Nickname (palette/Alt+click)
                  description: "Sort curves by length", // Tooltip text
                  category: "Comma",                    // Ribbon tab group
                  subCategory: "Data")                  // Ribbon panel
        {
        }

        // ---------------------------------------------------------------------
        // Parameter registration
        // ---------------------------------------------------------------------

        protected override void RegisterInputParams(GH_InputParamManager p)
        {
            p.AddCurveParameter(
                name: "Curves",
                nickname: "C",
                description: "Curves to sort",
                access: GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager p)
        {
            p.AddCurveParameter(
                name: "Curves",
                nickname: "C",
                description: "Sorted curves",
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
            // Input list
            List<Curve> curves = new List<Curve>();
            if (!DA.GetDataList(0, curves))
                return;

            // Original indices of the curves that are kept
            RhinoList<int> indices = new RhinoList<int>(curves.Count);

            // Sort keys, one per kept curve
            double[] lengths = new double[curves.Count];
            int count = 0;

            for (int i = 0; i < curves.Count; i++)
            {
                Curve c = curves[i];
                if (c == null || !c.IsValid)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                        string.Format("Item #{0} is null or invalid; skipped.", i));
                    continue;
                }

                double len = 0.0;
                try
                {
                    len = c.GetLength();
                }
                catch
                {
                    // Fallback: measure again over the full domain if the plain length call
                    // throws.
                    try
                    {
                        len = c.GetLength(new Interval(c.Domain.T0, c.Domain.T1));
                    }
                    catch
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                            string.Format("Item #{0} length could not be computed; skipped.", i));
                        continue;
                    }
                }

                // Items skipped here are also absent from Indices, so outputs can be shorter than
                // the input.
                if (double.IsNaN(len) || double.IsInfinity(len) || len <= 0.0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                        string.Format("Item #{0} has non-positive length; skipped.", i));
                    continue;
                }

                indices.Add(i);
                lengths[count++] = len;
            }

            // Empty lists are set rather than left unset, so downstream components get empty data
            // instead of nulls.
            if (count == 0)
            {
                DA.SetDataList(0, new List<Curve>());
                DA.SetDataList(1, new List<int>());
                return;
            }

            // RhinoList.Sort(double[]) needs one key per list item
            if (count < lengths.Length)
                Array.Resize(ref lengths, count);

            // Sort the RhinoList in-place using the lengths as keys
            indices.Sort(lengths);

            // Apply the final index order to construct sorted curve list
            List<Curve> sortedCurves = new List<Curve>(count);
            foreach (int i in indices)
                sortedCurves.Add(curves[i]);

            // Set outputs
            DA.SetDataList(0, sortedCurves);
            // Indices are positions in the original input, e.g. lengths 4, 1, 3 give indices 1, 2,
            // 0.
            DA.SetDataList(1, indices);
        }

        // ---------------------------------------------------------------------
        // GH metadata
        // ---------------------------------------------------------------------

        protected override Bitmap Icon => Resources.Comma_Data_SortLength;

        public override Guid ComponentGuid => new Guid("3A9F2C10-8D4B-4E2F-B1C3-ABCDEF012345");

        public override GH_Exposure Exposure => GH_Exposure.tertiary;
    }
}

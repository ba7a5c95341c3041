/*
 * Splits one input list into chunks of Size items whose starts lie size − overlap items apart,
 * placing each chunk in its own branch {0}, {1}, … of the output tree. Without Wrap, chunks stop
 * at the end of the list and a short trailing chunk is kept only if it has at least two items, or
 * one when Size is 1. With Wrap, every chunk is full size and indices past the end loop back to
 * the start.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Comma.GH.Components; // access to Resources namespace

namespace Comma.GH.Components.Datas
{
    public class ListOverlapRepeatComponent : GH_Component
    {
        public ListOverlapRepeatComponent()
            : base("Partition List Plus", "Partition+", "Partition a list into sub-lists with overlap", "Comma", "Data") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("List", "L", "List to partition with overlap", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Size", "S", "Size of partitions", GH_ParamAccess.item, 2);
            pManager.AddIntegerParameter("Overlap", "O", "Overlap item count", GH_ParamAccess.item, 0);
            pManager.AddBooleanParameter("Wrap", "W", "Wrap index to list bounds", GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Chunks", "C", "List chunks", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var list = new List<IGH_Goo>();
            int size = 2;
            int overlap = 0;
            bool wrap = false;

            // Without list data the component returns without setting the output; the other inputs
            // keep their defaults (2, 0, false) if their GetData calls fail.
            if (!DA.GetDataList(0, list)) return;
            DA.GetData(1, ref size);
            DA.GetData(2, ref overlap);
            DA.GetData(3, ref wrap);

            var tree = new GH_Structure<IGH_Goo>();

            int srcCount = list.Count;
            // An empty list or a non-positive size gives an empty tree instead of entering the
            // loop.
            if (srcCount == 0 || size <= 0)
            {
                DA.SetDataTree(0, tree);
                return;
            }

            // sanitize overlap to be in [0, size-1]
            if (overlap < 0) overlap = 0;
            // Example: Size 3 with Overlap 5 becomes Overlap 2, so the stride is 1.
            if (overlap >= size) overlap = size - 1;

            int stride = Math.Max(1, size - overlap);
            int partIndex = 0;

            int start = 0;
            while (start < srcCount)
            {
                var path = new GH_Path(partIndex++);

                if (wrap)
                {
                    // wrap produces full-size partitions, last one may duplicate earlier items
                    for (int k = 0; k < size; k++)
                    {
                        // Example: 5 items, Size 3, Overlap 1 (stride 2) with Wrap gives [0,1,2],
                        // [2,3,4], [4,0,1].
                        int idx = (start + k) % srcCount;
                        var item = list[idx];
                        // Each chunk gets the result of Duplicate() when it returns one, otherwise
                        // the item itself, so null items stay null.
                        tree.Append(item?.Duplicate() ?? item, path);
                    }
                }
                else
                {
                    // partial trailing chunk allowed if it has at least 2 items
                    int remaining = srcCount - start;
                    int take = Math.Min(size, remaining);
                    int minToKeep = Math.Min(size, 2);
                    // Example: the same 5 items without Wrap give [0,1,2] and [2,3,4]; at start 4
                    // only one item remains, below the minimum of 2, so the loop ends.
                    if (take < minToKeep) break; // skip trailing chunks with fewer than two items
                    for (int k = 0; k < take; k++)
                    {
                        var item = list[start + k];
                        tree.Append(item?.Duplicate() ?? item, path);
                    }
                }

                start += stride;
            }

            DA.SetDataTree(0, tree);
        }

        protected override System.Drawing.Bitmap Icon => Comma.GH.Components.Properties.Resources.Comma_Data_SeriesSubRepeat;
        public override Guid ComponentGuid => new Guid("69838CFB-A101-4539-BF56-87F9B4A9B124");
    }
}

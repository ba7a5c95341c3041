using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Comma.GH.Components; // access to Resources namespace

namespace Comma.GH.Components.Datas
{
    /// <summary>
    /// Branch-aware grouping component that groups items of a primary list by their string key, while grouping corresponding items
    /// from a value list into the same output branches. Keys are trimmed and compared case-insensitively.
    /// </summary>
    public class GroupByKeysComponent : GH_Component
    {
        public GroupByKeysComponent()
            : base("Group By Keys", "GrpKeys",
                    "Groups items from a primary list into branches based on similar string keys, and groups corresponding items from additional lists into the same branches. Branch-aware: grouping applies per input branch.",
                    "Comma", "Data") { }

        protected override void RegisterInputParams(GH_InputParamManager p)
        {
            p.AddTextParameter("Keys", "K", "String keys used for grouping (branch-aware)", GH_ParamAccess.tree);
            p.AddGenericParameter("Values A", "A", "Values to group alongside keys; must align with keys per branch", GH_ParamAccess.tree);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager p)
        {
            p.AddTextParameter("Grouped Keys", "K", "Key string for each output branch", GH_ParamAccess.tree);
            p.AddGenericParameter("Grouped Values A", "A", "Grouped values corresponding to keys", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Read input trees. Keys is the primary tree.
            var treeKeys = new GH_Structure<GH_String>();
            var treeVals = new GH_Structure<IGH_Goo>();

            if (!DA.GetDataTree(0, out treeKeys)) return;
            if (!DA.GetDataTree(1, out treeVals)) return;

            var outKeys = new GH_Structure<GH_String>();
            var outVals = new GH_Structure<IGH_Goo>();

            // If the primary key tree is empty, return empty trees.
            if (treeKeys.PathCount == 0)
            {
                DA.SetDataTree(0, outKeys);
                DA.SetDataTree(1, outVals);
                return;
            }

            // For each primary key branch, group items
            for (int bi = 0; bi < treeKeys.PathCount; bi++)
            {
                var keyPath = treeKeys.Paths[bi];
                // Branches are matched by path, not by position; a key branch with no value branch
                // at the same path gets an empty list and is skipped because its effective count
                // is zero.
                var keysBranch = treeKeys.get_Branch(keyPath) as IList<GH_String> ?? new List<GH_String>();
                var valsBranch  = treeVals.get_Branch(keyPath) as IList<IGH_Goo> ?? new List<IGH_Goo>();

                // Determine effective count (align to the smaller of keys/ values lists for this branch)
                int effectiveCount = Math.Min(keysBranch.Count, valsBranch.Count);
                if (effectiveCount == 0) continue;
                if (keysBranch.Count != valsBranch.Count)
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, $"Branch {keyPath}: keys and values counts differ; using {effectiveCount} pairs.");

                // Build mapping from key string -> list of indexes (within this branch)
                var keyOrder = new List<string>();
                // Case-insensitive comparison merges "Wall" and "wall" into one group; the first
                // spelling seen becomes the emitted key string.
                var groups = new Dictionary<string, List<int>>(StringComparer.InvariantCultureIgnoreCase);


                for (int i = 0; i < effectiveCount; i++)
                {
                    string keyStr = null;
                    var kGoo = keysBranch[i];
                    if (kGoo != null)
                        keyStr = kGoo.Value;
                    if (keyStr == null)
                        keyStr = string.Empty;
                    // Trimming happens before lookup, so " A" and "a" land in the same group; null
                    // keys become an empty key and form their own group.
                    keyStr = keyStr.Trim();

                    if (!groups.TryGetValue(keyStr, out var inds))
                    {
                        inds = new List<int>();
                        groups[keyStr] = inds;
                        // keyOrder keeps first-appearance order, since dictionary enumeration
                        // order is not something to rely on for stable branch numbering.
                        keyOrder.Add(keyStr);
                    }
                    inds.Add(i);
                }

                // Emit one output branch per unique key for this input branch
                for (int ki = 0; ki < keyOrder.Count; ki++)
                {
                    var key = keyOrder[ki];
                    var inds = groups[key];

                    // compute path for outputs: original input path + key index
                    var origIndices = keyPath.Indices ?? new int[0];
                    var outIndices = new int[origIndices.Length + 1];
                    for (int i = 0; i < origIndices.Length; i++) outIndices[i] = origIndices[i];
                    // The last path index is the key's first-appearance rank, e.g. input path
                    // {0;2} with keys [b,a,b] gives {0;2;0} for b and {0;2;1} for a.
                    outIndices[origIndices.Length] = ki;
                    var outPath = new GH_Path(outIndices);

                    // append key string to outKeys at outPath
                    outKeys.Append(new GH_String(key), outPath);

                    // append corresponding grouped values
                    foreach (var idx in inds)
                    {
                        var srcGoo = valsBranch[idx];
                        // Values are duplicated so output goo are not shared with the input tree;
                        // a null value stays null and keeps its slot in the group.
                        outVals.Append(srcGoo?.Duplicate() ?? srcGoo, outPath);
                    }
                }
            }

            DA.SetDataTree(0, outKeys);
            DA.SetDataTree(1, outVals);
        }

        /// <summary>
        /// Nothing in this component calls this helper; keys are read directly as GH_String.
        /// </summary>
        private string ConvertKeyToString(IGH_Goo goo)
        {
            if (goo == null) return null;
            var s = goo as GH_String;
            if (s != null && s.Value != null) return s.Value;
            try
            {
                var sv = goo.ScriptVariable();
                if (sv != null) return sv.ToString();
            }
            catch
            {
            }
            try { return goo.ToString(); } catch { return null; }
        }

        protected override System.Drawing.Bitmap Icon => Comma.GH.Components.Properties.Resources.Comma_Data_GroupByKey;
        public override Guid ComponentGuid => new Guid("5C2D3E4F-6A7B-4890-9C1D-0A1B2C3D4E5F");
        public override GH_Exposure Exposure => GH_Exposure.primary;
    }
}

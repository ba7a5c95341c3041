/*
 * Returns the items of one branch of a data tree, chosen by its position among the tree's paths
 * rather than by path value. The tree and integer index are read first. An empty tree gives a
 * warning and an index outside the path range gives an error. Otherwise the branch found through
 * the path at that position is written to the list output.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Comma.GH.Components.Datas
{
    public class BranchByIndexComponent : GH_Component
    {
        public BranchByIndexComponent()
          : base("Branch Index", "Branch #", "Retrieves all items in a specified branch by index", "Comma", "Data")
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter(
                "Tree",
                "T",
                "Input tree",
                 GH_ParamAccess.tree);

            pManager.AddIntegerParameter(
                "Branch Index",
                "i",
                "Tree branch index",
                GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(
                "List",
                "L",
                "List of items in specified branch",
                GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Structure<IGH_Goo> tree = new GH_Structure<IGH_Goo>();
            int index = 0;

            if (!DA.GetDataTree("Tree", out tree))
                return;

            if (!DA.GetData("Branch Index", ref index))
                return;

            if (tree == null || tree.PathCount == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input tree has no branches");
                return;
            }

            // Example: a tree with paths {0;0}, {0;1}, {1;0} has PathCount 3, so valid indices are
            // 0 to 2, and index 3 or -1 reports an error naming 0 to 2.
            if (index < 0 || index >= tree.PathCount)
            {
                AddRuntimeMessage(
                    GH_RuntimeMessageLevel.Error,
                    $"Branch index {index} is out of range. Valid range is 0 to {tree.PathCount - 1}");
                return;
            }

            // The index counts positions in the Paths list, so index 2 picks the third stored
            // path, which need not be path {2}.
            var path = tree.Paths[index];
            var list = tree.get_Branch(path) as IList<IGH_Goo>;

            // If the branch cannot be cast to an IList of goo, an empty list is written instead of
            // null.
            DA.SetDataList("List", list ?? new List<IGH_Goo>());
        }

        protected override Bitmap Icon => Properties.Resources.Comma_Data_BranchIndex;
        public override Guid ComponentGuid => new Guid("84905B38-E180-4076-B2F6-1B010832374C");
    }
}

/*
 * Splits a list into its first and last items and everything between them. Both ends are located
 * with a wrapping index helper, then every other position is copied in order. Output 0 receives
 * the middle items and output 1 receives the two ends.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Grasshopper.Kernel;

namespace Comma.GH.Components.Datas
{
    public class CullEndsComponent : GH_Component
    {
        public CullEndsComponent()
          : base(
                  "Cull Ends",
                  "CullE",
                  "Cull (remove) first end last items from a list",
                  "Comma",
                  "Data")
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter(
                "List",
                "L",
                "List to cull",
                 GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(
                "List",
                "L",
                "Culled list.",
                GH_ParamAccess.list);

            pManager.AddGenericParameter(
            "Remainder",
            "R",
            "Remain list.",
            GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var inputList = new List<object>();

            if (!DA.GetDataList(0, inputList))
                return;

            int listCount = inputList.Count;

            // An empty list sets both outputs to empty lists so downstream components still
            // receive a value.
            if (listCount == 0)
            {
                DA.SetDataList(0, new List<object>());
                DA.SetDataList(1, new List<object>());
                return;
            }

            // For a list of 5, index 0 wraps to 0 and -1 wraps to 4. With a single item both
            // resolve to 0, so the ends list holds that item twice and the middle list is empty.
            int firstIndex  = GetWrappedIndex(listCount, 0);
            int lastIndex   = GetWrappedIndex(listCount, -1);

            var culledList = new List<object>();
            culledList.Add(inputList[firstIndex]);
            culledList.Add(inputList[lastIndex]);

            var remainingList = new List<object>();
            for (int i = 0; i < listCount; i++)
            {
                if (i == firstIndex || i == lastIndex)
                    continue;

                remainingList.Add(inputList[i]);
            }

            DA.SetDataList(0, remainingList);
            DA.SetDataList(1, culledList);
        }

        /// <summary>
        /// Maps any integer into 0 to listCount - 1. The C# remainder keeps the sign of the
        /// dividend, so a negative result is shifted up by listCount; for example, -7 with 5 gives
        /// -2, then 3.
        /// </summary>
        private int GetWrappedIndex(int listCount, int iIn)
        {
            if (listCount == 0)
                return 0;

            int index = iIn % listCount;
            if (index < 0)
            {
                index += listCount;
            }
            return index;
        }

        protected override Bitmap Icon => Properties.Resources.Comma_Data_CullEnds;
        public override Guid ComponentGuid => new Guid("160F7EE1-A3FB-4F2B-B8D3-045BB9BF54D2");
    }
}

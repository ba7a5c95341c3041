/*
 * Base for components that sort geometries along a scalar derived from each item's anchor point,
 * with subclasses supplying that scalar through GetKey. Items for which
 * GeometryAnchor.TryGetAnchorPoint fails are skipped with a remark. The rest are sorted ascending
 * by key and output together with their original input positions.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Comma.GH.Components;
using Rhino.Collections;
using Rhino.Geometry;
using Comma.Core;

namespace Comma.GH.Components.Datas
{
    public abstract class SortByAxisComponent : GH_Component
    {
        protected SortByAxisComponent(string name, string nickname, string description)
            : base(name, nickname, description, "Comma", "Data") { }

        protected override void RegisterInputParams(GH_InputParamManager p)
        {
            p.AddGeometryParameter("Geometries", "G", "Geometries to sort", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager p)
        {
            p.AddGeometryParameter("Geometries", "G", "Sorted geometries", GH_ParamAccess.list);
            p.AddIntegerParameter("Indices", "I", "Index map", GH_ParamAccess.list);
        }

        // Derived classes return the scalar key to sort ascending by.
        protected abstract double GetKey(Point3d pt);

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var inGeoms = new List<IGH_GeometricGoo>();
            if (!DA.GetDataList(0, inGeoms)) return;

            var validIndices = new RhinoList<int>(inGeoms.Count);
            double[] keys = new double[inGeoms.Count];
            int validCount = 0;

            Point3d pt = default(Point3d);
            for (int i = 0; i < inGeoms.Count; i++)
            {
                // A false result skips the item, so the key array and validIndices stay paired
                // entry for entry.
                if (!GeometryAnchor.TryGetAnchorPoint(inGeoms[i], out pt))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, $"Item #{i} has no valid anchor point; skipped.");
                    continue;
                }
                validIndices.Add(i);
                keys[validCount++] = GetKey(pt);
            }

            if (validCount == 0)
            {
                DA.SetDataList(0, new List<IGH_GeometricGoo>());
                DA.SetDataList(1, new List<int>());
                return;
            }

            // Drops the unfilled tail so the keys array matches validIndices in length for the
            // keyed sort.
            if (validCount < keys.Length)
                Array.Resize(ref keys, validCount);

            // Example: if GetKey returns X and the anchors have X = 3, −1, 2, the indices become
            // [1,2,0].
            validIndices.Sort(keys);

            var outGeoms = new List<IGH_GeometricGoo>(validCount);
            foreach (int origIdx in validIndices)
                outGeoms.Add(inGeoms[origIdx]);

            DA.SetDataList(0, outGeoms);
            // Indices refer to input positions, so skipped items do not appear in the map.
            DA.SetDataList(1, validIndices);
        }

        public override GH_Exposure Exposure => GH_Exposure.tertiary;
    }
}

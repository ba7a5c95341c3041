/*
 * Sorts a list of geometries by surface area, smallest first, and outputs them together with their
 * original input positions. Each item is unwrapped to its Rhino object and measured with
 * AreaMassProperties according to its type: Brep, Mesh, Extrusion, Curve, or a Surface converted
 * to a temporary Brep. Items that are null, invalid, of any other type, or whose area computation
 * fails or throws are skipped with a remark. The surviving indices are then reordered by their
 * areas in one keyed sort.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Comma.GH.Components;
using Rhino.Geometry;
using Rhino.Collections;

namespace Comma.GH.Components.Datas
{
    /// <summary>
    /// Sorts geometries by area (ascending) and outputs sorted geometries and index map.
    /// </summary>
    public class SortAreaComponent : GH_Component
    {
        public SortAreaComponent()
            : base("Sort Area", "SArea",
                   "Sort geometries by area",
                   "Comma", "Data") { }

        protected override void RegisterInputParams(GH_InputParamManager p)
        {
            p.AddGeometryParameter("Geometries", "G", "Geometries to sort", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager p)
        {
            p.AddGeometryParameter("Geometries", "G", "Sorted geometries", GH_ParamAccess.list);
            p.AddIntegerParameter("Indices", "I", "Index map", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var inGeoms = new List<IGH_GeometricGoo>();
            if (!DA.GetDataList(0, inGeoms)) return;

            // validIndices and areas grow in step, so areas[j] is always the area of input item
            // validIndices[j]; areas is sized for the worst case and compacted later.
            var validIndices = new RhinoList<int>(inGeoms.Count);
            double[] areas = new double[inGeoms.Count];
            int validCount = 0;

            for (int i = 0; i < inGeoms.Count; i++)
            {
                var goo = inGeoms[i];
                if (goo == null || !goo.IsValid)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, $"Item #{i} is null or invalid; skipped.");
                    continue;
                }

                object scriptObj;
                try
                {
                    // The Rhino object behind the goo decides which area computation applies; a
                    // throwing conversion skips the item.
                    scriptObj = goo.ScriptVariable();
                }
                catch
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, $"Item #{i} could not be inspected; skipped.");
                    continue;
                }

                AreaMassProperties amp = null;
                Brep nestedBrep = null;

                try
                {
                    switch (scriptObj)
                    {
                        case Brep brep:
                            if (brep.IsValid)
                                amp = AreaMassProperties.Compute(brep);
                            break;
                        case Mesh mesh:
                            if (mesh.IsValid)
                                amp = AreaMassProperties.Compute(mesh);
                            break;
                        // Extrusion is matched before Surface, so it is measured directly instead
                        // of through a Brep conversion.
                        case Extrusion ext:
                            if (ext.IsValid)
                                amp = AreaMassProperties.Compute(ext);
                            break;
                        case Curve curve:
                            if (curve.IsValid)
                                amp = AreaMassProperties.Compute(curve);
                            break;
                        case Surface surface:
                            if (surface.IsValid)
                            {
                                // CreateFromSurface can return null, which leaves amp null and
                                // leads to the skip below.
                                nestedBrep = Brep.CreateFromSurface(surface);
                                if (nestedBrep != null)
                                    amp = AreaMassProperties.Compute(nestedBrep);
                            }
                            break;
                    }
                }
                catch
                {
                    // nothing, amp remains null
                }

                // The temporary Brep is disposed on this path too, since it is only needed for the
                // measurement.
                if (amp == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, $"Item #{i} has no computable area; skipped.");
                    nestedBrep?.Dispose();
                    continue;
                }

                // The absolute value makes the sort key non-negative whatever sign the computation
                // reports.
                double area = Math.Abs(amp.Area);
                amp.Dispose();
                nestedBrep?.Dispose();

                validIndices.Add(i);
                areas[validCount++] = area;
            }

            if (validCount == 0)
            {
                DA.SetDataList(0, new List<IGH_GeometricGoo>());
                DA.SetDataList(1, new List<int>());
                return;
            }

            // Trims the unused tail so the key array has exactly one entry per valid index.
            if (validCount < areas.Length)
                Array.Resize(ref areas, validCount);

            // Example: areas 5, (null item), 2 at inputs 0, 1, 2 give validIndices [0,2] with keys
            // [5,2], sorted to [2,0].
            validIndices.Sort(areas);

            var outGeoms = new List<IGH_GeometricGoo>(validCount);
            foreach (int idx in validIndices)
                outGeoms.Add(inGeoms[idx]);

            DA.SetDataList(0, outGeoms);
            // The index output lists original input positions, so skipped items leave gaps, as
            // [2,0] in the example above.
            DA.SetDataList(1, validIndices);
        }

        protected override System.Drawing.Bitmap Icon => Comma.GH.Components.Properties.Resources.Comma_Data_SortArea;
        public override Guid ComponentGuid => new Guid("E1B7A2F0-3C4D-4B8F-9D2E-1234567890AB");

        public override GH_Exposure Exposure => GH_Exposure.tertiary;
    }
}

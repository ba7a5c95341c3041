/*
 * Fills holes in a brep by removing inner trim loops from a copy of the input with the document's
 * absolute tolerance, or 0.01 when no document is open. A negative Index removes all holes in one
 * call. Otherwise inner loops are counted face by face across the whole brep and only the one at
 * Index is removed. When there are no holes, the index is out of range, or removal returns null,
 * the input brep is passed through with a warning or an error.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino.DocObjects;
using System;
using System.Collections.Generic;

namespace Comma.GH.Components.Surfaces
{
    public class UntrimHoleComponent : GH_Component
    {
        public UntrimHoleComponent() : base("Untrim Hole", "UH", "Untrims all holes (interior trims) that do not touch surface borders", "Comma", "Surface")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBrepParameter("Brep", "B", "Trimmed surface or brep", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Index", "I", "Index of inner loop to remove. -1 removes all inner loops.", GH_ParamAccess.item, -1);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddBrepParameter("Brep", "B", "Surface with holes filled", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Brep brep = null;
            // A missing or null brep ends the solve with no output set.
            if (!DA.GetData(0, ref brep) || brep == null) return;

            if (!brep.IsValid)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Invalid brep.");
                return;
            }

            int loopIndex = -1;
            DA.GetData(1, ref loopIndex);

            // Determine tolerance based on model units
            double tol = Rhino.RhinoDoc.ActiveDoc?.ModelAbsoluteTolerance ?? 0.01;

            // Removal runs on this duplicate, so the input brep stays available as the
            // pass-through result.
            Brep newBrep = brep.DuplicateBrep();
            Brep result = null;

            // Any negative Index, not only -1, removes every hole.
            if (loopIndex < 0)
            {
                result = newBrep.RemoveHoles(tol);
            }
            else
            {
                var innerLoopIndexes = new List<ComponentIndex>();

                // Collect all inner loop indexes from the brep
                for (int i = 0; i < newBrep.Faces.Count; i++)
                {
                    // The numbering follows face order and then loop order, e.g. with two holes on
                    // face 0 and one on face 1, Index 2 selects face 1's hole.
                    foreach (var loop in newBrep.Faces[i].Loops)
                    {
                        if (loop.LoopType == BrepLoopType.Inner)
                        {
                            // LoopIndex is the loop's index in the whole brep, so the
                            // ComponentIndex points to the same loop whichever face holds it.
                            innerLoopIndexes.Add(new ComponentIndex(ComponentIndexType.BrepLoop, loop.LoopIndex));
                        }
                    }
                }

                if (innerLoopIndexes.Count == 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Brep has no inner loops (holes) to remove.");
                    DA.SetData(0, brep);
                    return;
                }

                // The original input brep, not the duplicate, is passed through unchanged whenever
                // no hole is removed.
                if (loopIndex >= innerLoopIndexes.Count)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                        $"Index {loopIndex} is out of range. There are only {innerLoopIndexes.Count} inner loops.");
                    DA.SetData(0, brep);
                    return;
                }

                // A one-item list makes RemoveHoles drop only the selected loop and keep every
                // other hole.
                var indexList = new List<ComponentIndex> { innerLoopIndexes[loopIndex] };
                result = newBrep.RemoveHoles(indexList, tol);
            }

            if (result == null)
            {
                // Unlike the no-hole and out-of-range cases, which only warn, a failed removal is
                // reported as an error.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to remove holes.");
                DA.SetData(0, brep);
                return;
            }

            DA.SetData(0, result);
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.Comma_Surface_UntrimHole;
        public override Guid ComponentGuid => new Guid("A5E9AAE3-18E6-445E-827B-E0B3DDC362D4");
    }
}

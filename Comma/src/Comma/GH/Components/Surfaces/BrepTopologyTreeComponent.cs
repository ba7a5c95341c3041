/*
 * Reads one valid brep and, only when it is solid, outputs its vertex points plus, for every face,
 * the vertex indices of each trim loop arranged in a consistent winding. SolveInstance gets the
 * brep and hands it to ExtractBrepLoops, which walks faces and loops. GetSortedLoopVertexIndices
 * puts each loop's vertices in order along the loop's 3D curve. CalculatePolygonNormal gives the
 * winding direction of that order, which is then compared with the face normal. Loop branches are
 * keyed by solve iteration, face and loop index, and the component Message reports whether the
 * solid is planar.
 */
using Comma.GH.Components.Properties;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Display;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Comma.GH.Components.Surfaces
{
    public class BrepTopologyTreeComponent : GH_Component
    {
        public BrepTopologyTreeComponent()
          : base("Brep Topology", "Topology",
              "Extract topology of a brep",
              "Comma", "Surface")
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBrepParameter("Brep", "B", "Base Brep", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddPointParameter("Vertices", "V", "Vertices of brep", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Outer Loops", "OL", "Outer loops of brep", GH_ParamAccess.tree);
            pManager.AddIntegerParameter("Inner Loops", "IL", "Inner loops of brep", GH_ParamAccess.tree);
            pManager.AddBooleanParameter("Has Holes", "HL", "Flag of holes on outer loops", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Brep brep = null;

            if (!DA.GetData(0, ref brep))
            {
                return;
            }
            if (!brep.IsValid)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Brep is not valid");
                return;
            }
            // The iteration number becomes the first path element, so each brep of a list input
            // gets its own set of branches.
            ExtractBrepLoops(brep, DA.Iteration, out Point3d[] vertices, out GH_Structure<GH_Integer> outerLoops, out GH_Structure<GH_Integer> innerLoops, out List<bool> hasHoles);

            DA.SetDataList(0, vertices);
            DA.SetDataTree(1, outerLoops);
            DA.SetDataTree(2, innerLoops);
            DA.SetDataList(3, hasHoles);
        }



        private void ExtractBrepLoops(Brep brep, int iter, out Point3d[] vertices, out GH_Structure<GH_Integer> outerLoops, out GH_Structure<GH_Integer> innerLoops, out List<bool> hasHoles)
        {
            // Vertices are duplicated before the solid check, so the point output is still filled
            // when the loop trees come back empty for an open brep.
            vertices = brep.DuplicateVertices();

            outerLoops = new GH_Structure<GH_Integer>();
            innerLoops = new GH_Structure<GH_Integer>();
            hasHoles = new List<bool>();

            if (!brep.IsSolid)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Brep is not solid.");
                // Clearing the message keeps the planar or non-planar label of an earlier solve
                // from staying on a brep that failed the check.
                Message = "";
                return;
            }
            int planarSurfaces = 0, nonPlanarSurfaces = 0;

            for (int faceIndex = 0; faceIndex < brep.Faces.Count; faceIndex++)
            {
                BrepFace face = brep.Faces[faceIndex];

                if (face.IsPlanar()) planarSurfaces++;
                else nonPlanarSurfaces++;


                bool hasHole = false;

                for (int loopIndex = 0; loopIndex < face.Loops.Count; loopIndex++)
                {
                    var loop = face.Loops[loopIndex];
                    Curve loopCurve = loop.To3dCurve();
                    // A loop whose 3D curve can't be built is skipped, leaving a gap in the loop
                    // indices used in the paths.
                    if (loopCurve == null) continue;

                    List<int> indices = GetSortedLoopVertexIndices(loop, loopCurve, vertices);
                    // At least three distinct vertices are needed for a polygon normal, so shorter
                    // loops are left out of both trees.
                    if (indices.Count < 3) continue;

                    // The loop normal is taken from the ordered vertices so the winding can be
                    // compared with the face normal below.
                    Vector3d loopNormal = CalculatePolygonNormal(indices, vertices);

                    // Face Normal, at the middle of the face's domain; the surface normal is turned
                    // round on a reversed face, so it points to the face's outer side.
                    Vector3d faceNormal = face.NormalAt(face.Domain(0).Mid, face.Domain(1).Mid);
                    if (face.OrientationIsReversed) faceNormal.Reverse();

                    // Inward
                    if (Vector3d.VectorAngle(loopNormal, faceNormal) > Math.PI / 2)
                    {
                        // A loop whose polygon normal points more than 90° away from the outward
                        // face normal is reversed, so an outer loop ends up counter-clockwise seen
                        // from outside the solid (right-hand rule about the outward normal).
                        indices.Reverse();
                    }

                    // Inner loop revert
                    if (loop.LoopType == BrepLoopType.Inner)
                    {
                        // Inner loops are flipped once more, so holes wind opposite to their outer
                        // loop, clockwise seen from outside.
                        indices.Reverse();
                    }

                    // Example: the loop at index 1 of face 3 in the first iteration lands in
                    // branch {0;3;1}.
                    GH_Path outputPath = new GH_Path(iter, faceIndex, loopIndex) ;

                    List<GH_Integer> ghList = indices.Select(i => new GH_Integer(i)).ToList();

                    if (loop.LoopType == BrepLoopType.Outer)
                    {
                        outerLoops.AppendRange(ghList, outputPath);
                    }
                    else if (loop.LoopType == BrepLoopType.Inner)
                    {
                        innerLoops.AppendRange(ghList, outputPath);
                        hasHole = true;
                    }
                }
                // A face without holes still gets an empty inner-loop branch at {iter;face;0}, so
                // the inner tree has at least one branch per face and stays aligned with Has
                // Holes, which gets one flag per face in face order.
                if (!hasHole)
                {
                    GH_Path emptyPath = new GH_Path(iter, faceIndex,0);
                    innerLoops.EnsurePath(emptyPath);
                }

                hasHoles.Add(hasHole);
            }

            // Non-planar faces only raise a warning; their loops are still written to the trees.
            if (nonPlanarSurfaces > 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Brep contains {nonPlanarSurfaces} non-planar surfaces");
                Message = "Solid non-planar brep";
            }
            else
            {
                Message = "Solid planar brep";
            }
        }
        /// <summary>
        /// Newell's method: for each edge from a vertex to the next (wrapping to the first), it
        /// adds cross terms that sum to twice the projected areas, so the result points along the
        /// right-hand normal of the vertex order, even for a slightly non-planar loop. Example:
        /// (0,0),(1,0),(1,1),(0,1) in the XY plane sum to Z = 0+0+2+0 = 2, unitized to (0,0,1); the
        /// reverse order gives (0,0,-1).
        /// </summary>
        private Vector3d CalculatePolygonNormal(List<int> indices, Point3d[] vertices)
        {
            Vector3d normal = Vector3d.Zero;
            int count = indices.Count;

            for (int i = 0; i < count; i++)
            {
                Point3d current = vertices[indices[i]];
                Point3d next = vertices[indices[(i + 1) % count]];

                normal.X += (current.Y - next.Y) * (current.Z + next.Z);
                normal.Y += (current.Z - next.Z) * (current.X + next.X);
                normal.Z += (current.X - next.X) * (current.Y + next.Y);
            }

            normal.Unitize();
            return normal;
        }


        /// <summary>
        /// Collects the start and end vertex of each trim's edge into a set, which drops the copies
        /// shared by neighbouring edges and skips trims without an edge. It then orders the
        /// vertices by the parameter of their closest point on the loop curve, so the result
        /// follows the loop's direction. On a closed curve the vertex at the seam may sort first or
        /// last, which keeps the same cyclic order.
        /// </summary>
        private List<int> GetSortedLoopVertexIndices(BrepLoop loop, Curve loopCurve, Point3d[] allVertices)
        {
            HashSet<int> uniqueIndices = new HashSet<int>();

            foreach (var trim in loop.Trims)
            {
                var edge = trim.Edge;
                if (edge == null) continue;

                uniqueIndices.Add(edge.StartVertex.VertexIndex);
                uniqueIndices.Add(edge.EndVertex.VertexIndex);
            }

            var paramList = new List<(int index, double param)>();
            foreach (int index in uniqueIndices)
            {
                Point3d pt = allVertices[index];
                loopCurve.ClosestPoint(pt, out double param);
                paramList.Add((index, param));
            }

            paramList.Sort((a, b) => a.param.CompareTo(b.param));
            return paramList.Select(p => p.index).ToList();
        }


        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Resources.Comma_Grasshopper_Components_Surface_BrepTopology;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("FA5DC2ED-B9BE-45A8-9AB2-ED1E84662E7C"); }
        }

        public override GH_Exposure Exposure => GH_Exposure.tertiary;
    }
}

// Stand-in for RhinoCommon: a subdivision object, kept as its control net (a mesh).
using Rhino.DocObjects;

namespace Rhino.Geometry
{
    public partial class SubD : GeometryBase
    {
        private Mesh _controlNet;
        public static SubD CreateFromMesh(Mesh mesh) => mesh == null || !mesh.IsValid ? null : new SubD { _controlNet = mesh.DuplicateMesh() };
        public override ObjectType ObjectType => ObjectType.SubD;
        public override bool IsValid => _controlNet != null && _controlNet.IsValid;
        /// <summary>
        /// These are the control net's bounds, while RhinoCommon bounds the limit surface.
        /// </summary>
        public override BoundingBox GetBoundingBox(bool accurate) => _controlNet.GetBoundingBox(accurate);
        public override bool Transform(Transform xform) => _controlNet.Transform(xform);
        public override GeometryBase Duplicate() => new SubD { _controlNet = _controlNet.DuplicateMesh() };
    }
}

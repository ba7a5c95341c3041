// Stand-in for RhinoCommon: the geometry base class and point objects.
using System;
using Rhino.DocObjects;
using Rhino.Runtime;

namespace Rhino.Geometry
{
    public abstract partial class GeometryBase : CommonObject
    {
        public virtual bool IsValid => true;
        public abstract ObjectType ObjectType { get; }
        public abstract BoundingBox GetBoundingBox(bool accurate);
        public BoundingBox GetBoundingBox(Transform xform)
        {
            var dup = Duplicate();
            dup.Transform(xform);
            return dup.GetBoundingBox(true);
        }
        public BoundingBox GetBoundingBox(Plane plane) => GetBoundingBox(Geometry.Transform.ChangeBasis(Plane.WorldXY, plane));
        public abstract bool Transform(Transform xform);
        public bool Translate(Vector3d translationVector) => Transform(Geometry.Transform.Translation(translationVector));
        public bool Translate(double x, double y, double z) => Translate(new Vector3d(x, y, z));
        public bool Rotate(double angleRadians, Vector3d rotationAxis, Point3d rotationCenter) =>
            Transform(Geometry.Transform.Rotation(angleRadians, rotationAxis, rotationCenter));
        public bool Scale(double scaleFactor) => Transform(Geometry.Transform.Scale(Point3d.Origin, scaleFactor));
        public abstract GeometryBase Duplicate();
    }

    public partial class Point : GeometryBase
    {
        public Point(Point3d location) { Location = location; }
        public Point3d Location { get; set; }
        public override bool IsValid => Location.IsValid;
        public override ObjectType ObjectType => ObjectType.Point;
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Location, Location);
        public override bool Transform(Transform xform) { Location = xform * Location; return true; }
        public override GeometryBase Duplicate() => new Point(Location);
    }
}

namespace Rhino.DocObjects
{
    /// <summary>
    /// This stub declares only some of RhinoCommon's ObjectType members; others such as Grip and
    /// Detail are not defined here.
    /// </summary>
    [Flags]
    public enum ObjectType : uint
    {
        None = 0, Point = 1, PointSet = 2, Curve = 4, Surface = 8, Brep = 0x10, Mesh = 0x20, Light = 0x100,
        Annotation = 0x200, InstanceDefinition = 0x800, InstanceReference = 0x1000, TextDot = 0x2000,
        Hatch = 0x10000, Extrusion = 0x40000000, SubD = 0x40000, AnyObject = 0xFFFFFFFF
    }
}

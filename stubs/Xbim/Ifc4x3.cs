// Stand-in for the Xbim IFC4x3 schema classes the IFC bridge names. As its callers treat them, the bridge entities are
// IFC4 object definitions and spatial structure elements, and the 4x3 placement classes are the IFC4 ones.
using Xbim.Common;

namespace Xbim.Ifc4x3.GeometryResource
{
    [StepEntity(1)] public class IfcCartesianPoint : Ifc4.GeometryResource.IfcCartesianPoint { }
    [StepEntity(3)] public class IfcAxis2Placement3D : Ifc4.GeometryResource.IfcAxis2Placement3D { }
}

namespace Xbim.Ifc4x3.GeometricConstraintResource
{
    [StepEntity(2)] public class IfcLocalPlacement : Ifc4.GeometricConstraintResource.IfcLocalPlacement { }
}

namespace Xbim.Ifc4x3.ProductExtension
{
    public enum IfcElementCompositionEnum { ELEMENT }

    /// <summary>Takes the 4x3 composition enum and stores it in the IFC4 attribute.</summary>
    public abstract class IfcSpatialStructureElement : Ifc4.ProductExtension.IfcSpatialStructureElement
    {
        public new IfcElementCompositionEnum? CompositionType
        {
            get => (IfcElementCompositionEnum?)base.CompositionType;
            set => base.CompositionType = (Ifc4.ProductExtension.IfcElementCompositionEnum?)value;
        }
    }
    [StepEntity(10)] public class IfcBridge : IfcSpatialStructureElement { }
    [StepEntity(11)] public class IfcBridgePart : IfcSpatialStructureElement { }
}

// Stand-in for RhinoCommon: object kinds that the plug-ins only test for by type.
namespace Rhino.Geometry
{
    public class TextEntity { }
    public class TextDot { }
    public class Hatch { }
    public class InstanceReferenceGeometry { }
}

namespace Rhino.Geometry
{
    public class Light { }
}

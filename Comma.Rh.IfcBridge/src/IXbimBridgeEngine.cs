using Newtonsoft.Json;
using Xbim.Common;
using Xbim.Ifc4x3.MeasureResource;
using Xbim.Ifc4x3.ProductExtension;
using Xbim.Ifc4x3.PropertyResource;

namespace Comma.Rh.IfcBridge
{
    /// <summary>
    /// Contract for an engine that reads building-model files back into the design tool.
    /// </summary>
    public interface IXbimBridgeEngine
    {
        IfcImportResult Import(IfcImportRequest request);
    }
}

/*
 * Declares a single-method contract mapping an IfcImportRequest to an IfcImportResult.
 */
namespace Comma.Rh.IfcBridge
{
    public interface IXbimBridgeEngine
    {
        IfcImportResult Import(IfcImportRequest request);
    }
}

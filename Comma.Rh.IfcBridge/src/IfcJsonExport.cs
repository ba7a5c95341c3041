using System;

namespace Comma.Rh.IfcBridge
{
    /// <summary>
    /// Static entry point; each call builds a fresh writer, so no state carries between exports.
    /// </summary>
    public static class IfcJsonExport
    {
        public static bool TryWriteFromJson(string json, string outputPath, Action<string>? log)
        {
            var writer = new XbimIfcJsonExportWriter();
            return writer.TryWrite(json, outputPath, log);
        }
    }
}

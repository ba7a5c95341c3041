/*
 * Carries one import's inputs: the source file path, the root layer path, a spaces flag, an XYZ
 * offset and an optional logging callback.
 */
using System;

namespace Comma.Rh.IfcBridge
{
    public sealed class IfcImportRequest
    {
        public string FilePath { get; set; }
        public string LayerRootPath { get; set; }
        public bool ImportSpaces { get; set; }
        public double OffsetX { get; set; }
        public double OffsetY { get; set; }
        public double OffsetZ { get; set; }
        public Action<string> Logger { get; set; }
    }
}

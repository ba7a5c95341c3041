/*
 * Holds an import's outcome: a success flag with error text, unit scale, origin, skip and error
 * counts, and the produced meshes. Each mesh has flat vertex and face arrays, a color, naming,
 * project/site/building/storey context and properties.
 */
using System.Collections.Generic;

namespace Comma.Rh.IfcBridge
{
    public sealed class IfcImportResult
    {
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
        public double UnitScale { get; set; }
        public double OriginX { get; set; }
        public double OriginY { get; set; }
        public double OriginZ { get; set; }
        public int Skipped { get; set; }
        public int Errors { get; set; }
        /// <summary>
        /// Starts as an empty list so items can be added directly; every other collection here
        /// defaults to null.
        /// </summary>
        public List<IfcMeshItem> Items { get; set; } = new List<IfcMeshItem>();
    }

    public sealed class IfcMeshItem
    {
        /// <summary>
        /// Flat array; nothing here checks its length against Faces.
        /// </summary>
        public double[] Vertices { get; set; }
        public int[] Faces { get; set; }
        public float[] Color { get; set; }
        public string Name { get; set; }
        public string IfcType { get; set; }
        public string GlobalId { get; set; }
        public string MaterialName { get; set; }
        public string LayerPath { get; set; }
        public string Project { get; set; }
        public string Site { get; set; }
        public string Building { get; set; }
        public string Storey { get; set; }
        public Dictionary<string, string> Properties { get; set; }
    }
}

/*
 * Serializable-style property bags describing an export, with no logic of their own. A root
 * carries the output path, schema, application identity and option flags. It holds three kinds of
 * geometry: standalone mesh items, string-keyed shared definitions, and instances that name a
 * definition by DefId and carry their own transform and properties. All collections start null
 * until other code sets them.
 */
using System;
using System.Collections.Generic;

namespace Comma.Rh.IfcBridge
{
    internal sealed class IfcExportJsonRoot
    {
        public string OutputPath { get; set; }
        public string Schema { get; set; }
        public bool UseBridge { get; set; }
        public Dictionary<string, string> DocUserStrings { get; set; }
        public List<IfcExportJsonItem> Items { get; set; }
        /// <summary>
        /// Each definition's geometry is stored once under its key; nothing here checks that an
        /// instance's DefId matches a key.
        /// </summary>
        public Dictionary<string, IfcExportJsonDefinition> Definitions { get; set; }
        public List<IfcExportJsonInstance> Instances { get; set; }
        public string ApplicationFullName { get; set; }
        public string ApplicationVersion { get; set; }
        public string ApplicationIdentifier { get; set; }
        public string ApplicationOrganization { get; set; }
        public bool UseIfc4PointListTessellation { get; set; }
        /// <summary>
        /// A flat list whose length is not enforced here.
        /// </summary>
        public List<double> WorldAnchorMeters { get; set; }
        public Dictionary<string, string> PropertyTypes { get; set; }
    }

    internal sealed class IfcExportJsonItem
    {
        public string Name { get; set; }
        public string LayerPath { get; set; }
        public string Type { get; set; }
        public string MaterialName { get; set; }
        public List<double> Color { get; set; }
        /// <summary>
        /// Vertex coordinates and face indices are flat lists, and nothing here ties their lengths
        /// together.
        /// </summary>
        public List<double> Verts { get; set; }
        public List<int> Faces { get; set; }
        public List<double> PlacementOrigin { get; set; }
        public Dictionary<string, string> Properties { get; set; }
    }

    internal sealed class IfcExportJsonDefinition
    {
        public string Name { get; set; }
        public List<double> Verts { get; set; }
        public List<int> Faces { get; set; }
    }

    internal sealed class IfcExportJsonInstance
    {
        public string DefId { get; set; }
        public string Name { get; set; }
        public string LayerPath { get; set; }
        public string Type { get; set; }
        public string MaterialName { get; set; }
        public List<double> Color { get; set; }
        /// <summary>
        /// A flat list of numbers, length unchecked.
        /// </summary>
        public List<double> Transform { get; set; }
        public Dictionary<string, string> Properties { get; set; }
    }
}

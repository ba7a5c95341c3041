/*
 * Runs at assembly load through Grasshopper's priority hook. It registers the single-letter symbol
 * and the 24 by 24 icon for the Comma category, then lets loading proceed.
 */
using Comma.Core;
using Comma.GH.Components.Properties;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Gradient;
using Grasshopper.Kernel;

namespace Comma.GH.Components.Helps
{
    public class TabProperties : GH_AssemblyPriority
    {
        public override GH_LoadingInstruction PriorityLoad()
        {
            var gh = Instances.ComponentServer;
            gh.AddCategorySymbolName("Comma", 'C');
            gh.AddCategoryIcon("Comma", SharedResources.Logo24x24);
            return GH_LoadingInstruction.Proceed;
        }
    }
}

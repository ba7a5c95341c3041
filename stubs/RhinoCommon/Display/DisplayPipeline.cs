// Stand-in for RhinoCommon's display: the pipeline is a renderer's stand-in that records what it is asked to draw.
using System.Collections.Generic;

namespace Rhino.Display
{
    public partial class DisplayPipeline
    {
        /// <summary>Every draw call, in order: the method name and its arguments.</summary>
        public List<(string Call, object[] Args)> Drawn { get; } = new List<(string, object[])>();
        internal void Record(string call, params object[] args) => Drawn.Add((call, args));
    }

    public partial class RhinoViewport
    {
    }
}

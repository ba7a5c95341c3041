using System.Collections.Generic;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;

// Text measuring in Mono's System.Drawing is not thread-safe, and menus and previews measure text: run tests one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Comma.Tests
{
    /// <summary>Joins the plug-in as the host does: the component server loads Comma.gha, a document holds the
    /// components, inputs get persistent data or wires, a solution runs, outputs are read back.</summary>
    static class Host
    {
        public static readonly GH_AssemblyInfo Info =
            Instances.ComponentServer.LoadAssembly(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Comma.gha"));

        public static GH_Component Add(this GH_Document doc, string name)
        {
            var c = (GH_Component)Instances.ComponentServer.Find(name).CreateInstance();
            doc.AddObject(c, false);
            return c;
        }
        public static GH_Component Component(string name, out GH_Document doc) => (doc = new GH_Document()).Add(name);

        public static GH_Component Set(this GH_Component c, int input, params object[] values)
        {
            var p = c.Params.Input[input];
            p.GetType().GetMethod("SetPersistentData").Invoke(p, new object[] { values });
            return c;
        }
        /// <summary>Wires a floating generic param holding the tree into the input.</summary>
        public static GH_Component SetTree(this GH_Component c, int input, GH_Structure<IGH_Goo> tree)
        {
            var src = new Param_GenericObject();
            foreach (var path in tree.Paths) src.PersistentData.AppendRange(tree.get_Branch(path), path);
            c.OnPingDocument().AddObject(src, false);
            c.Params.Input[input].AddSource(src);
            return c;
        }
        public static GH_Structure<IGH_Goo> Tree(params object[][] branches)
        {
            var t = new GH_Structure<IGH_Goo>();
            for (int i = 0; i < branches.Length; i++)
                t.AppendRange(branches[i].Select(GH_Convert.ToGoo), new GH_Path(i));
            return t;
        }

        public static GH_Component Solve(this GH_Component c)
        {
            c.OnPingDocument().NewSolution(true);
            return c;
        }
        public static List<object> Out(this GH_Component c, int output) =>
            c.Params.Output[output].VolatileData.AllData(false).Select(g => g?.ScriptVariable()).ToList();
        public static List<T> Out<T>(this GH_Component c, int output) => c.Out(output).Cast<T>().ToList();
        public static IGH_Structure OutTree(this GH_Component c, int output) => c.Params.Output[output].VolatileData;
        public static IList<string> Messages(this GH_Component c, GH_RuntimeMessageLevel level) => c.RuntimeMessages(level);
    }
}

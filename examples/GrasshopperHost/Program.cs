using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Display;

namespace GrasshopperHost
{
    /// <summary>Does Grasshopper's part: loads every *.gha beside the program, then opens the editor, or with
    /// --solve places one component on a new document, sets its inputs from text, solves and prints its outputs.</summary>
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            var folder = AppDomain.CurrentDomain.BaseDirectory;
            foreach (var gha in Directory.GetFiles(folder, "*.gha").OrderBy(f => f))
            {
                var info = Instances.ComponentServer.LoadAssembly(gha);
                Console.WriteLine($"Loaded {Path.GetFileName(gha)}: {info?.Name}");
            }
            if (args.Length == 1 && args[0] == "--solve")
            {
                Console.Error.WriteLine("Usage: GrasshopperHost.exe [--solve \"<component name>\" Input=value ...]");
                return 1;
            }
            return args.Length > 1 && args[0] == "--solve" ? Solve(args[1], args.Skip(2).ToArray()) : OpenEditor();
        }

        static int OpenEditor()
        {
            foreach (var p in Instances.ComponentServer.ObjectProxies.OrderBy(p => p.Category).ThenBy(p => p.SubCategory).ThenBy(p => p.Name))
                Console.WriteLine($"  {p.Category} > {p.SubCategory} > {p.Name}");
            Application.EnableVisualStyles();
            // Eto dialogs (Comma > Settings...) run on the headless Eto platform; no other platform is served.
            new Eto.Forms.Application(new EtoHeadless.HeadlessPlatform());
            var editor = new GH_DocumentEditor { Text = "Grasshopper", Width = 1200, Height = 800 };
            var canvas = editor.Controls.OfType<GH_Canvas>().FirstOrDefault();
            if (canvas == null) editor.Controls.Add(canvas = new GH_Canvas { Dock = DockStyle.Fill });
            canvas.Document = new GH_Document();
            Instances.DocumentEditor = editor;
            Instances.OnCanvasCreated(canvas);
            Application.Idle += (s, e) => RhinoApp.RaiseIdle();
            Application.Run(editor);
            // Grasshopper writes its settings when it shuts down, so what Settings... confirmed survives a restart.
            Instances.Settings.WritePersistentSettings();
            return 0;
        }

        static int Solve(string name, string[] inputs)
        {
            var proxy = Instances.ComponentServer.Find(name);
            if (proxy == null || !(proxy.CreateInstance() is GH_Component component))
            {
                Console.Error.WriteLine($"No component named \"{name}\".");
                return 1;
            }
            var doc = new GH_Document();
            doc.AddObject(component, false);
            foreach (var group in inputs.Select(a => a.Split(new[] { '=' }, 2)).GroupBy(kv => kv[0]))
            {
                var param = component.Params.Input.FirstOrDefault(p => p.Name == group.Key || p.NickName == group.Key);
                if (param == null) { Console.Error.WriteLine($"No input named \"{group.Key}\"."); return 1; }
                // each value goes through the param's own goo and its text cast
                var texts = group.Select(kv => kv.Length > 1 ? kv[1] : "").ToArray();
                var values = texts.Select(text => Cast(param.Type, text)).ToArray();
                var unread = texts.Where((text, i) => text != "" && values[i] == null).FirstOrDefault();
                if (unread != null) { Console.Error.WriteLine($"Input \"{group.Key}\" cannot read \"{unread}\"."); return 1; }
                param.GetType().GetMethod("SetPersistentData").Invoke(param, new object[] { values });
            }
            doc.NewSolution(true);
            foreach (var output in component.Params.Output)
            {
                Console.WriteLine($"{output.Name}:");
                foreach (var path in output.VolatileData.Paths)
                {
                    Console.WriteLine($"  {path}");
                    foreach (var item in output.VolatileData.get_Branch(path)) Console.WriteLine($"    {item?.ToString() ?? "<null>"}");
                }
            }
            foreach (var level in new[] { GH_RuntimeMessageLevel.Error, GH_RuntimeMessageLevel.Warning, GH_RuntimeMessageLevel.Remark })
                foreach (var message in component.RuntimeMessages(level)) Console.WriteLine($"{level}: {message}");
            // Rhino's viewport asks the document to draw its previews after each solution.
            var display = new DisplayPipeline();
            doc.DrawViewportWires(display, new RhinoViewport());
            foreach (var (call, drawn) in display.Drawn)
                Console.WriteLine($"Preview: {call} " + string.Join(" ", drawn.Select(a => a is Array array ? string.Join(" ", array.Cast<object>()) : a)));
            return component.RuntimeMessageLevel == GH_RuntimeMessageLevel.Error ? 2 : 0;
        }

        /// <summary>The goo the input reads from the text (an interface input tries a point, then the text's own goo), or null.</summary>
        static IGH_Goo Cast(Type gooType, string text)
        {
            var goo = gooType.IsInterface ? new GH_Point() : (IGH_Goo)Activator.CreateInstance(gooType);
            if (goo.CastFrom(text) && gooType.IsInstanceOfType(goo)) return goo;
            var plain = gooType.IsInterface && text != "" ? GH_Convert.ToGoo(text) : null;
            return gooType.IsInstanceOfType(plain) ? plain : null;
        }
    }
}

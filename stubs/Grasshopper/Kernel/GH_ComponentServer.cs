// Stand-in for Grasshopper: the component server loads plug-in assemblies and registers their document objects.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;

namespace Grasshopper.Kernel
{
    /// <summary>A registered document object type: its description, and a factory for new instances.</summary>
    public class GH_ObjectProxy
    {
        internal GH_ObjectProxy(Type type, IGH_DocumentObject sample)
        {
            Type = type; Guid = sample.ComponentGuid; Name = sample.Name; NickName = sample.NickName;
            Category = sample.Category; SubCategory = sample.SubCategory; Exposure = sample.Exposure; Icon = sample.Icon_24x24;
        }
        public Type Type { get; }
        public Guid Guid { get; }
        public string Name { get; }
        public string NickName { get; }
        public string Category { get; }
        public string SubCategory { get; }
        public GH_Exposure Exposure { get; }
        public Bitmap Icon { get; }
        public IGH_DocumentObject CreateInstance() => (IGH_DocumentObject)Activator.CreateInstance(Type);
    }

    public class GH_ComponentServer
    {
        private readonly List<GH_ObjectProxy> _proxies = new List<GH_ObjectProxy>();
        private readonly Dictionary<string, char> _symbols = new Dictionary<string, char>();
        private readonly Dictionary<string, Bitmap> _icons = new Dictionary<string, Bitmap>();
        private readonly HashSet<Assembly> _loaded = new HashSet<Assembly>();

        public List<GH_AssemblyInfo> Libraries { get; } = new List<GH_AssemblyInfo>();
        public IEnumerable<GH_ObjectProxy> ObjectProxies => _proxies;

        public void AddCategorySymbolName(string category, char symbol) => _symbols[category] = symbol;
        public void AddCategoryIcon(string category, Bitmap icon) => _icons[category] = icon;
        public char GetCategorySymbol(string category) => _symbols.TryGetValue(category, out var c) ? c : '\0';
        public Bitmap GetCategoryIcon(string category) => _icons.TryGetValue(category, out var b) ? b : null;

        public GH_AssemblyInfo LoadAssembly(string path) => LoadAssembly(Assembly.LoadFrom(path));

        /// <summary>Creates the assembly's GH_AssemblyInfo, runs every GH_AssemblyPriority, then registers every public
        /// non-abstract document object that has a parameterless constructor.</summary>
        public GH_AssemblyInfo LoadAssembly(Assembly assembly)
        {
            var info = Libraries.FirstOrDefault(l => l.GetType().Assembly == assembly);
            if (!_loaded.Add(assembly)) return info;
            var types = assembly.GetTypes().Where(t => t.IsPublic && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null).ToList();
            var infoType = types.FirstOrDefault(t => typeof(GH_AssemblyInfo).IsAssignableFrom(t));
            if (infoType != null) Libraries.Add(info = (GH_AssemblyInfo)Activator.CreateInstance(infoType));
            foreach (var t in types.Where(t => typeof(GH_AssemblyPriority).IsAssignableFrom(t)))
                if (((GH_AssemblyPriority)Activator.CreateInstance(t)).PriorityLoad() == GH_LoadingInstruction.Abort) return info;
            foreach (var t in types.Where(t => typeof(IGH_DocumentObject).IsAssignableFrom(t)))
            {
                var sample = (IGH_DocumentObject)Activator.CreateInstance(t);
                if (_proxies.All(p => p.Guid != sample.ComponentGuid)) _proxies.Add(new GH_ObjectProxy(t, sample));
            }
            return info;
        }

        /// <summary>The registered object whose name, nickname or guid is the given text.</summary>
        public GH_ObjectProxy Find(string nameNickNameOrGuid) =>
            _proxies.FirstOrDefault(p => p.Name == nameNickNameOrGuid) ?? _proxies.FirstOrDefault(p => p.NickName == nameNickNameOrGuid)
            ?? (Guid.TryParse(nameNickNameOrGuid, out var g) ? EmitObjectProxy(g) : null)
            ?? _proxies.FirstOrDefault(p => string.Equals(p.Name, nameNickNameOrGuid, StringComparison.OrdinalIgnoreCase));
        public GH_ObjectProxy EmitObjectProxy(Guid id) => _proxies.FirstOrDefault(p => p.Guid == id);
        public IGH_DocumentObject EmitObject(Guid id) => EmitObjectProxy(id)?.CreateInstance();
    }
}

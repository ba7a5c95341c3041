// Stand-in for Grasshopper: the Grasshopper.Kernel.Attributes namespace, which a component file imports.
namespace Grasshopper.Kernel.Attributes
{
    /// <summary>A component's canvas attributes.</summary>
    public class GH_ComponentAttributes : GH_ObjectAttributes
    {
        public GH_ComponentAttributes(IGH_Component component) : base(component, new System.Drawing.SizeF(100, 40)) { }
    }
}

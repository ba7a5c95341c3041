// Stand-in: a headless Eto platform for the real Eto.Forms package (no platform is served here).
// Every handler interface is answered by a DispatchProxy that keeps the property values it is given.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Eto;
using Eto.Drawing;
using Eto.Forms;

namespace EtoHeadless
{
    public class HeadlessPlatform : Platform
    {
        /// <summary>Called while a window is shown modally: the user's actions on it go here. ShowModal then returns.</summary>
        public static Action<Window> ModalShown;

        /// <summary>The user's answer to a common dialog (colour, file...); with none, the dialog is cancelled.</summary>
        public static Func<CommonDialog, DialogResult> DialogShown;

        public override string ID => "Headless";
        public override bool IsDesktop => true;

        public HeadlessPlatform()
        {
            foreach (var type in typeof(Widget).Assembly.GetTypes())
                if (type.IsInterface && type.IsPublic | type.IsNestedPublic && type.Name == "IHandler" && !type.ContainsGenericParameters)
                {
                    var create = typeof(DispatchProxy).GetMethod("Create").MakeGenericMethod(type, typeof(HandlerProxy));
                    Add(type, () => create.Invoke(null, null));
                }
        }

        /// <summary>A mouse press on the control, raised through the widget's callback as a platform does.</summary>
        public static void MouseDown(Control control) =>
            ((Control.ICallback)((ICallbackSource)control).Callback).OnMouseDown(control,
                new MouseEventArgs(MouseButtons.Primary, Keys.None, PointF.Empty));
    }

    /// <summary>Answers every member of a handler interface: properties keep their values, other calls do nothing.</summary>
    public class HandlerProxy : DispatchProxy
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        protected override object Invoke(MethodInfo method, object[] args)
        {
            string name = method.Name;
            if (name.StartsWith("set_") && args.Length == 1)
            {
                _values[name.Substring(4)] = args[0];
                return null;
            }
            if (name.StartsWith("get_") && args.Length == 0 && _values.TryGetValue(name.Substring(4), out var value))
                return value;
            var widget = _values.TryGetValue("Widget", out var w) ? w : null;
            switch (name)
            {
                case "get_Enabled":
                case "get_Visible":
                    return true;
                case "ShowModal" when widget is Window window:
                    HeadlessPlatform.ModalShown?.Invoke(window);
                    break;
                case "ShowDialog" when widget is CommonDialog dialog:
                    return HeadlessPlatform.DialogShown?.Invoke(dialog) ?? DialogResult.Cancel;
            }
            var type = method.ReturnType;
            if (type == typeof(Task)) return Task.FromResult(0);
            return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
        }
    }
}

// Stand-in for Rhino.UI.RhinoEtoApp: the main window that Eto dialogs are shown over.
namespace Rhino.UI
{
    public static class RhinoEtoApp
    {
        private static Eto.Forms.Window _mainWindow;

        /// <summary>The host's main window; made on the Eto platform the start created, the first time it is asked for.</summary>
        public static Eto.Forms.Window MainWindow => _mainWindow ?? (_mainWindow = new Eto.Forms.Form { Title = "Rhino" });
    }
}

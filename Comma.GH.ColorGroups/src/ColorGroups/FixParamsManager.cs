/*
 * Switches Grasshopper parameters to show their name instead of their icon, either for the whole
 * active document on demand or automatically as parameters are added. The enabled and debug flags
 * are stored in Grasshopper settings and loaded by the static constructor, which hooks the canvas
 * if it exists or waits for one to be created. Only one document holds the ObjectsAdded handler at
 * a time, and _attachedDoc tracks which one. The reset methods put parameters back to the
 * application-wide icon mode.
 */
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Rhino;
using System.Linq;
using Grasshopper.GUI;
using System.Windows.Forms;

namespace Comma.GH.ColorGroups.ColorGroups
{
    public static class FixParamsManager
    {
        const string SettingsKeyEnabled = "Comma.ColorGroups.FixParams.Enabled";
        const string SettingsKeyDebug = "Comma.ColorGroups.FixParams.Debug";

        static bool _enabled;
        static bool _debug;
        /// <summary>
        /// The document currently subscribed to ObjectsAdded, or null when none is; AttachHandlers
        /// and DetachHandlers keep it in step with the subscription.
        /// </summary>
        static GH_Document _attachedDoc;

        public static bool Enabled
        {
            get { return _enabled; }
            set
            {
                // Returning early on an unchanged value avoids rewriting the setting and attaching
                // a second time.
                if (_enabled == value) return;
                _enabled = value;

                Instances.Settings.SetValue(SettingsKeyEnabled, _enabled);
                if (_enabled)
                {
                    AttachHandlers();
                }
                else
                {
                    DetachHandlers();
                }
            }
        }

        public static bool Debug
        {
            get { return _debug; }
            set
            {
                if (_debug == value) return;
                _debug = value;

                Instances.Settings.SetValue(SettingsKeyDebug, _debug);
            }
        }

        static FixParamsManager()
        {
            // Enabled defaults to true, so new parameters are fixed until the user turns the
            // feature off.
            _enabled = Instances.Settings.GetValue(SettingsKeyEnabled, true);
            _debug = Instances.Settings.GetValue(SettingsKeyDebug, false);

            if (Instances.ActiveCanvas != null)
            {
                Instances.ActiveCanvas.DocumentChanged += ActiveCanvas_DocumentChanged;

                if (_enabled)
                    AttachHandlers();
            }
            else
            {
                // With no canvas yet there is no document to watch, so OnCanvasCreated finishes
                // the setup later.
                Instances.CanvasCreated += OnCanvasCreated;
            }
        }

        static GH_Document ActiveDoc => Instances.ActiveCanvas?.Document;

        public static void FixAll()
        {
            var doc = ActiveDoc;
            if (doc == null) return;

            foreach (var par in doc.Objects.OfType<IGH_Param>())
                FixInput(par);
        }

        public static void ResetAll()
        {
            var doc = ActiveDoc;
            if (doc == null) return;

            int modified = 0;
            foreach (var par in doc.Objects.OfType<IGH_Param>())
            {
                // Only parameters not already in application mode are counted, so the log and
                // canvas refresh happen only when something changed; for example, five parameters
                // with two in name mode give modified = 2.
                if (par.IconDisplayMode != GH_IconDisplayMode.application)
                {
                    par.IconDisplayMode = GH_IconDisplayMode.application;
                    modified++;
                }
            }

            if (_debug && modified > 0)
                RhinoApp.WriteLine($"[FixParams] Reset icon mode to 'application' for {modified} params.");

            if (modified > 0 && Instances.ActiveCanvas != null)
                Instances.ActiveCanvas.Refresh();
        }

        public static void ResetSelected()
        {
            var doc = ActiveDoc;
            if (doc == null) return;

            int modified = 0;
            var selectedParams = doc.SelectedObjects().OfType<IGH_Param>();

            foreach (var par in selectedParams)
            {
                if (par.IconDisplayMode != GH_IconDisplayMode.application)
                {
                    par.IconDisplayMode = GH_IconDisplayMode.application;
                    modified++;
                }
            }

            if (_debug && modified > 0)
                RhinoApp.WriteLine($"[FixParams] Reset icon mode to 'application' for {modified} selected params.");

            if (modified > 0 && Instances.ActiveCanvas != null)
                Instances.ActiveCanvas.Refresh();
        }

        static void AttachHandlers()
        {
            var doc = ActiveDoc;
            if (doc == null) return;
            // Returning for the same document stops ObjectsAdded from being subscribed twice,
            // which would run the handler twice for each addition.
            if (doc == _attachedDoc) return;

            if (_attachedDoc != null)
                DetachHandlers();

            doc.ObjectsAdded += OnObjectsAdded;
            _attachedDoc = doc;

            if (_debug) RhinoApp.WriteLine("[FixParams] Handlers attached.");
        }

        static void DetachHandlers()
        {
            if (_attachedDoc == null) return;

            _attachedDoc.ObjectsAdded -= OnObjectsAdded;

            if (_debug) RhinoApp.WriteLine("[FixParams] Handlers detached.");

            _attachedDoc = null;
        }

        static void OnObjectsAdded(object sender, GH_DocObjectEventArgs e)
        {
            // The flag is tested on every event, so nothing changes while the feature is off, even
            // if a handler is still subscribed.
            if (!_enabled) return;

            foreach (var par in e.Objects.OfType<IGH_Param>())
                FixInput(par);
        }

        static void FixInput(IGH_Param par)
        {
            if (par == null) return;
            if (par.IconDisplayMode != GH_IconDisplayMode.name)
            {
                par.IconDisplayMode = GH_IconDisplayMode.name;

                if (_debug)
                    RhinoApp.WriteLine($"[FixParams] Set icon mode to 'name' on '{par.NickName}'.");
            }
        }

        static void OnCanvasCreated(GH_Canvas canvas)
        {
            // Unsubscribing first makes this a one-time setup, so later canvases do not add more
            // DocumentChanged handlers.
            Instances.CanvasCreated -= OnCanvasCreated;
            canvas.DocumentChanged += ActiveCanvas_DocumentChanged;

            if (_enabled) AttachHandlers();
        }

        static void ActiveCanvas_DocumentChanged(GH_Canvas sender, GH_CanvasDocumentChangedEventArgs e)
        {
            // While disabled, a document switch leaves no document hooked; turning Enabled on
            // later attaches to the document that is active at that point.
            if (!_enabled) return;
            AttachHandlers();
        }
    }
}

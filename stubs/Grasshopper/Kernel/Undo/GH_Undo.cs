// Stand-in for Grasshopper: undo records. Each action swaps the document back and forth for real.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper.Kernel.Undo
{
    public interface IGH_UndoAction
    {
        void Undo(GH_Document doc);
        void Redo(GH_Document doc);
    }

    public class GH_UndoRecord
    {
        public GH_UndoRecord(string name, IEnumerable<IGH_UndoAction> actions) { Name = name; Actions = actions.ToList(); Guid = Guid.NewGuid(); }
        public string Name { get; }
        public Guid Guid { get; }
        public IList<IGH_UndoAction> Actions { get; }
    }

    public class GH_UndoServer
    {
        private readonly GH_Document _doc;
        private readonly List<GH_UndoRecord> _undo = new List<GH_UndoRecord>(), _redo = new List<GH_UndoRecord>();
        internal GH_UndoServer(GH_Document doc) { _doc = doc; }
        public int UndoCount => _undo.Count;
        public void PushUndoRecord(GH_UndoRecord record) { _undo.Add(record); _redo.Clear(); }
        public void Clear() { _undo.Clear(); _redo.Clear(); }
        public void PerformUndo()
        {
            if (_undo.Count == 0) return;
            var r = _undo[_undo.Count - 1]; _undo.RemoveAt(_undo.Count - 1);
            foreach (var a in r.Actions.Reverse()) a.Undo(_doc);
            _redo.Add(r);
            _doc.NewSolution(false);
        }
        public void PerformRedo()
        {
            if (_redo.Count == 0) return;
            var r = _redo[_redo.Count - 1]; _redo.RemoveAt(_redo.Count - 1);
            foreach (var a in r.Actions) a.Redo(_doc);
            _undo.Add(r);
            _doc.NewSolution(false);
        }
    }

    public class GH_UndoUtil
    {
        private readonly GH_Document _doc;
        internal GH_UndoUtil(GH_Document doc) { _doc = doc; }
        public Guid RecordEvent(string name, IEnumerable<IGH_UndoAction> actions)
        {
            var r = new GH_UndoRecord(name, actions);
            _doc.UndoServer.PushUndoRecord(r);
            return r.Guid;
        }
        public Guid RecordAddObjectEvent(string name, IGH_DocumentObject obj) => RecordEvent(name, new[] { new Actions.GH_AddObjectAction(obj) });
    }
}

namespace Grasshopper.Kernel.Undo.Actions
{
    /// <summary>Restores an object's state as it was when the action was made (and swaps back on redo).</summary>
    public class GH_GenericObjectAction : IGH_UndoAction
    {
        private readonly GH_DocumentObject _obj;
        private object _state;
        public GH_GenericObjectAction(IGH_DocumentObject obj) { _obj = obj as GH_DocumentObject; _state = _obj?.CaptureState(); }
        private void Swap()
        {
            if (_obj == null) return;
            var now = _obj.CaptureState();
            _obj.RestoreState(_state);
            _state = now;
            (_obj as IGH_ActiveObject)?.ExpireSolution(false);
        }
        public void Undo(GH_Document doc) => Swap();
        public void Redo(GH_Document doc) => Swap();
    }

    /// <summary>An object and its wires, taken out of a document or put back in.</summary>
    public abstract class GH_ObjectPresenceAction : IGH_UndoAction
    {
        private readonly IGH_DocumentObject _obj;
        private readonly List<(IGH_Param source, IGH_Param target)> _wires;
        protected GH_ObjectPresenceAction(IGH_DocumentObject obj)
        {
            _obj = obj;
            var own = GH_Document.ParamsOf(obj).ToList();
            _wires = own.SelectMany(p => p.Sources.Select(s => (s, p)).Concat(p.Recipients.Select(r => (p, r)))).ToList();
        }
        protected void Remove(GH_Document doc) => doc.RemoveObject(_obj, false);
        protected void Add(GH_Document doc)
        {
            doc.AddObject(_obj, false);
            foreach (var (s, t) in _wires) t.AddSource(s);
        }
        public abstract void Undo(GH_Document doc);
        public abstract void Redo(GH_Document doc);
    }
    public class GH_AddObjectAction : GH_ObjectPresenceAction
    {
        public GH_AddObjectAction(IGH_DocumentObject obj) : base(obj) { }
        public override void Undo(GH_Document doc) => Remove(doc);
        public override void Redo(GH_Document doc) => Add(doc);
    }
    public class GH_RemoveObjectAction : GH_ObjectPresenceAction
    {
        public GH_RemoveObjectAction(IGH_DocumentObject obj) : base(obj) { }
        public override void Undo(GH_Document doc) => Add(doc);
        public override void Redo(GH_Document doc) => Remove(doc);
    }
}

// Stand-in for NetOffice.OutlookApi (Outlook's object model): the application with its session,
// active inspector (mail window with a Word editor) and explorer, and the late-bound VBE that
// CorePropertyGetExtensions reads by name. No type named Exception here:
// the add-in's files that use this namespace mean System.Exception.
using NetOffice.OutlookApi.Enums;

namespace NetOffice.OutlookApi.Enums
{
    public enum OlEditorType { olEditorText = 1, olEditorHTML = 2, olEditorRTF = 3, olEditorWord = 4 }
}

namespace NetOffice.OutlookApi
{
    public class Application : COMObject
    {
        private _NameSpace _session;
        private _Inspector _inspector;
        private _Explorer _explorer;
        private NetOffice.VBIDEApi.VBE _vbe;

        public Application(ICOMObject parentObject, object underlyingObject) : base(parentObject, underlyingObject) { }

        private Application S { get { return (Application)UnderlyingObject; } }

        public string Name { get { return "Outlook"; } }
        public string Version { get { return "16.0.0.0"; } }
        public _NameSpace Session { get { lock (S) { return S._session ?? (S._session = new _NameSpace(S, null)); } } }

        /// <summary>Read late-bound by name ("VBE") as in Outlook; settable by the host (stand-in only).</summary>
        public NetOffice.VBIDEApi.VBE VBE { get { return S._vbe; } set { S._vbe = value; } }

        /// <summary>Stand-in only: the open item window (null when none) and the main window.</summary>
        public _Inspector Inspector { get { return S._inspector; } set { S._inspector = value; } }
        public _Explorer Explorer { get { return S._explorer; } set { S._explorer = value; } }

        public _Inspector ActiveInspector() { return S._inspector; }
        public _Explorer ActiveExplorer() { return S._explorer; }
    }

    public class _NameSpace : COMObject
    {
        public _NameSpace(ICOMObject parentObject, object underlyingObject) : base(parentObject, underlyingObject) { }
    }

    public class _Inspector : COMObject
    {
        private object _currentItem;
        private object _wordEditor;
        private OlEditorType _editorType = OlEditorType.olEditorWord;

        public _Inspector(ICOMObject parentObject, object underlyingObject) : base(parentObject, underlyingObject) { }

        private _Inspector S { get { return (_Inspector)UnderlyingObject; } }

        public object CurrentItem { get { return S._currentItem; } set { S._currentItem = value; } }
        public OlEditorType EditorType { get { return S._editorType; } set { S._editorType = value; } }
        /// <summary>The NetOffice.WordApi.Document of the item's body.</summary>
        public object WordEditor { get { return S._wordEditor; } set { S._wordEditor = value; } }
    }

    public class _Explorer : COMObject
    {
        private object _inlineEditor;

        public _Explorer(ICOMObject parentObject, object underlyingObject) : base(parentObject, underlyingObject) { }

        /// <summary>The Word document of an inline reply, null when none is open.</summary>
        public object ActiveInlineResponseWordEditor { get { return ((_Explorer)UnderlyingObject)._inlineEditor; } set { ((_Explorer)UnderlyingObject)._inlineEditor = value; } }
    }

    public class MailItem : COMObject
    {
        public MailItem(ICOMObject parentObject, object underlyingObject) : base(parentObject, underlyingObject) { }
    }

    public class NoteItem : COMObject
    {
        public NoteItem(ICOMObject parentObject, object underlyingObject) : base(parentObject, underlyingObject) { }
    }

    public class AppointmentItem : COMObject
    {
        public AppointmentItem(ICOMObject parentObject, object underlyingObject) : base(parentObject, underlyingObject) { }
    }
}

// Stand-in for NetOffice.VBIDEApi (the VBA editor's object model, VBIDE): an in-memory VBA project
// whose code modules hold lines, with the VBE's line numbering and procedure ranges, plus the
// editor's command bars, windows, references and the active code pane with its selection.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using NetOffice.OfficeApi;
using NetOffice.VBIDEApi.Enums;

namespace NetOffice.VBIDEApi.Enums
{
    /// <summary>
    /// Only two component types are defined here; the VBIDE enum also has vbext_ct_MSForm,
    /// vbext_ct_ActiveXDesigner and vbext_ct_Document.
    /// </summary>
    public enum vbext_ComponentType { vbext_ct_StdModule = 1, vbext_ct_ClassModule = 2 }
    public enum vbext_ProcKind { vbext_pk_Proc = 0, vbext_pk_Let = 1, vbext_pk_Set = 2, vbext_pk_Get = 3 }
}

namespace NetOffice.VBIDEApi.Events
{
    // The real namespace holds the VBIDE event sinks; src/ only imports it.
    internal static class NamespaceMarker { }
}

namespace NetOffice.VBIDEApi
{
    public class VBE : COMObject
    {
        private VBProject _project;
        private CommandBars _commandBars;
        private Windows _windows;
        private Window _mainWindow;
        private CodePane _activeCodePane;
        private EventHandler _changed;

        public VBE(ICOMObject parentObject, object underlyingObject) : base(parentObject, underlyingObject) { }

        private VBE S { get { return (VBE)UnderlyingObject; } }

        public static Type LateBindingApiWrapperType { get { return typeof(VBE); } }

        public VBProject ActiveVBProject { get { lock (S) { return S._project ?? (S._project = new VBProject(S, null)); } } }

        /// <summary>The pane the user works in; the setter is the host's (stand-in only).</summary>
        public CodePane ActiveCodePane { get { return S._activeCodePane; } set { S._activeCodePane = value; } }

        public CommandBars CommandBars
        {
            get
            {
                lock (S)
                {
                    if (S._commandBars == null)
                    {
                        S._commandBars = new CommandBars(S, null);
                        // The editor starts with just these two bars in this stub, while the real
                        // VBE has many more built-in ones.
                        S._commandBars.Add("Menu Bar");
                        S._commandBars.Add("Code Window");
                    }
                    return S._commandBars;
                }
            }
        }

        public Windows Windows { get { lock (S) { return S._windows ?? (S._windows = new Windows(S, null)); } } }

        /// <summary>The editor's main window; the host sets its HWnd to its editor form's handle.</summary>
        public Window MainWindow { get { lock (S) { return S._mainWindow ?? (S._mainWindow = new Window(S, null)); } } }

        /// <summary>Stand-in only: raised (on any thread) when a code module, a component name, the
        /// component list or a Saved flag changes. The sender is the CodeModule or VBComponent.</summary>
        public event EventHandler Changed
        {
            add { lock (S) { S._changed += value; } }
            remove { lock (S) { S._changed -= value; } }
        }

        internal void OnChanged(object sender)
        {
            S._changed?.Invoke(sender, EventArgs.Empty);
        }
    }

    public class VBProject : COMObject
    {
        private VBComponents _components;
        private References _references;

        public VBProject(ICOMObject parentObject, object underlyingObject) : base(parentObject, underlyingObject) { }

        private VBProject S { get { return (VBProject)UnderlyingObject; } }

        public VBComponents VBComponents { get { lock (S) { return S._components ?? (S._components = new VBComponents(S, null)); } } }
        public References References { get { lock (S) { return S._references ?? (S._references = new References(S, null)); } } }
        internal VBE VBE { get { return (VBE)S.ParentObject; } }
    }

    public class VBComponents : COMObject, IEnumerable<VBComponent>
    {
        private readonly List<VBComponent> _items = new List<VBComponent>();

        public VBComponents(ICOMObject parentObject, object underlyingObject) : base(parentObject, underlyingObject) { }

        internal List<VBComponent> Items { get { return ((VBComponents)UnderlyingObject)._items; } }
        internal VBE VBE { get { return ((VBProject)((VBComponents)UnderlyingObject).ParentObject).VBE; } }

        /// <summary>By name or 1-based index; an unknown name throws, as in the VBE.</summary>
        public VBComponent this[object index]
        {
            get
            {
                lock (Items)
                {
                    if (index is int i)
                    {
                        return Items[i - 1];
                    }
                    VBComponent comp = Items.Find(c => string.Equals(c.Name, index as string, StringComparison.OrdinalIgnoreCase));
                    if (comp == null)
                    {
                        throw new ArgumentException("Subscript out of range: no component named '" + index + "'", nameof(index));
                    }
                    return comp;
                }
            }
        }

        /// <summary>Adds an empty module named like the VBE does: Module1, Module2 … or Class1 ….</summary>
        public VBComponent Add(vbext_ComponentType ComponentType)
        {
            VBComponent comp = new VBComponent(this, null);
            comp.Type = ComponentType;
            string prefix = ComponentType == vbext_ComponentType.vbext_ct_ClassModule ? "Class" : "Module";
            lock (Items)
            {
                int n = 1;
                while (Items.Exists(c => string.Equals(c.Name, prefix + n, StringComparison.OrdinalIgnoreCase)))
                {
                    n++;
                }
                comp.Name = prefix + n;
                Items.Add(comp);
            }
            VBE.OnChanged(comp);
            return comp;
        }

        public IEnumerator<VBComponent> GetEnumerator()
        {
            lock (Items)
            {
                return new List<VBComponent>(Items).GetEnumerator();
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class _VBComponent_Old : COMObject
    {
        internal string _name = "";
        internal vbext_ComponentType _type;
        internal bool _saved = true;
        internal CodeModule _codeModule;

        public _VBComponent_Old(ICOMObject parentObject, object underlyingObject) : base(parentObject, underlyingObject) { }

        internal _VBComponent_Old S { get { return (_VBComponent_Old)UnderlyingObject; } }
        internal VBComponents Collection { get { return (VBComponents)S.ParentObject; } }

        /// <summary>A name another component of the project has throws, as in the VBE.</summary>
        public string Name
        {
            get { return S._name; }
            set
            {
                // Only a clash with another component's name is rejected. The VBE also refuses
                // names that are not valid VBA identifiers, which this stub accepts.
                lock (Collection.Items)
                {
                    if (Collection.Items.Exists(c => c.UnderlyingObject != S && string.Equals(c.Name, value, StringComparison.OrdinalIgnoreCase)))
                    {
                        throw new ArgumentException("Name conflicts with existing module: " + value);
                    }
                    S._name = value;
                }
                Collection.VBE.OnChanged(S);
            }
        }
    }

    public class VBComponent : _VBComponent_Old
    {
        public VBComponent(ICOMObject parentObject, object underlyingObject) : base(parentObject, underlyingObject) { }

        public vbext_ComponentType Type { get { return S._type; } internal set { S._type = value; } }
        public CodeModule CodeModule { get { lock (S) { return S._codeModule ?? (S._codeModule = new CodeModule(S, null)); } } }

        /// <summary>False after any change of the code module, true again after Save().</summary>
        public bool Saved { get { return S._saved; } }

        /// <summary>Stand-in only: the host's save command.</summary>
        public void Save()
        {
            S._saved = true;
            Collection.VBE.OnChanged(S);
        }
    }

    public class _CodeModule : COMObject
    {
        private static readonly Regex _header = new Regex(@"^\s*(?:(?:Public|Private|Friend)\s+)?(?:Static\s+)?(Sub|Function|Property\s+(Get|Let|Set))\s+(\w+)", RegexOptions.IgnoreCase);
        private static readonly Regex _end = new Regex(@"^\s*End\s+(Sub|Function|Property)\b", RegexOptions.IgnoreCase);
        private readonly List<string> _lines = new List<string>();
        private CodePane _codePane;

        public _CodeModule(ICOMObject parentObject, object underlyingObject) : base(parentObject, underlyingObject) { }

        private _CodeModule S { get { return (_CodeModule)UnderlyingObject; } }
        private List<string> L { get { return S._lines; } }

        public VBComponent Parent { get { return (VBComponent)S.ParentObject; } }
        public string Name { get { return Parent.Name; } }
        public int CountOfLines { get { lock (L) { return L.Count; } } }
        public CodePane CodePane { get { lock (L) { return S._codePane ?? (S._codePane = new CodePane(S, null)); } } }

        /// <summary>Count lines from the 1-based line startLine, joined by CRLF.</summary>
        public string Lines(int startLine, int count)
        {
            lock (L)
            {
                if (count <= 0)
                {
                    return "";
                }
                CheckLine(startLine, L.Count);
                return string.Join("\r\n", L.GetRange(startLine - 1, Math.Min(count, L.Count - startLine + 1)));
            }
        }

        /// <summary>Inserts the text (one line per line break) before line; a line past the end appends.</summary>
        public void InsertLines(int line, string code)
        {
            lock (L)
            {
                CheckLine(line, int.MaxValue);
                L.InsertRange(Math.Min(line - 1, L.Count), Regex.Split(code ?? "", "\r\n|\r|\n"));
            }
            Changed();
        }

        public void DeleteLines(int startLine)
        {
            DeleteLines(startLine, 1);
        }

        public void DeleteLines(int startLine, int count)
        {
            lock (L)
            {
                CheckLine(startLine, L.Count);
                L.RemoveRange(startLine - 1, Math.Min(count, L.Count - startLine + 1));
            }
            Changed();
        }

        /// <summary>Adds the text before the first procedure, or at the end when there is none.</summary>
        public void AddFromString(string code)
        {
            lock (L)
            {
                List<Proc> procs = Procs();
                L.InsertRange(procs.Count > 0 ? procs[0].Start - 1 : L.Count, Regex.Split(code ?? "", "\r\n|\r|\n"));
            }
            Changed();
        }

        /// <summary>First line of the procedure: the line after the last code line above its header
        /// (comments and blank lines above the header belong to it).</summary>
        public int ProcStartLine(string procName, vbext_ProcKind procKind)
        {
            return Find(procName, procKind).Start;
        }

        /// <summary>Line of the Sub/Function/Property header.</summary>
        public int ProcBodyLine(string procName, vbext_ProcKind procKind)
        {
            return Find(procName, procKind).Body;
        }

        /// <summary>Lines from ProcStartLine through the End line (the last procedure: through the module's end).</summary>
        public int ProcCountLines(string procName, vbext_ProcKind procKind)
        {
            return Find(procName, procKind).Count;
        }

        private static void CheckLine(int line, int max)
        {
            if (line < 1 || line > max)
            {
                throw new ArgumentOutOfRangeException(nameof(line), line, "Invalid line number");
            }
        }

        private void Changed()
        {
            Parent.S._saved = false;
            Parent.Collection.VBE.OnChanged(S);
        }

        private class Proc
        {
            public string Name;
            public vbext_ProcKind Kind;
            public int Start, Body, Count;
        }

        private Proc Find(string procName, vbext_ProcKind procKind)
        {
            lock (L)
            {
                Proc proc = Procs().Find(p => p.Kind == procKind && string.Equals(p.Name, procName, StringComparison.OrdinalIgnoreCase));
                if (proc == null)
                {
                    throw new ArgumentException("Sub or Function not defined: " + procName, nameof(procName));
                }
                return proc;
            }
        }

        // Reads the procedures from the lines (1-based line numbers); the caller holds the lock.
        private List<Proc> Procs()
        {
            List<Proc> procs = new List<Proc>();
            int lastCode = 0;
            Proc open = null;
            for (int i = 1; i <= L.Count; i++)
            {
                string text = L[i - 1].Trim();
                Match m = _header.Match(L[i - 1]);
                if (open == null && m.Success)
                {
                    string kind = m.Groups[2].Value.ToLowerInvariant();
                    open = new Proc
                    {
                        Name = m.Groups[3].Value,
                        Kind = kind == "get" ? vbext_ProcKind.vbext_pk_Get : kind == "let" ? vbext_ProcKind.vbext_pk_Let : kind == "set" ? vbext_ProcKind.vbext_pk_Set : vbext_ProcKind.vbext_pk_Proc,
                        Start = lastCode + 1,
                        Body = i
                    };
                    procs.Add(open);
                }
                else if (open != null && _end.IsMatch(L[i - 1]))
                {
                    open.Count = i - open.Start + 1;
                    open = null;
                }
                if (text.Length > 0 && !text.StartsWith("'") && !text.StartsWith("Rem ", StringComparison.OrdinalIgnoreCase))
                {
                    lastCode = i;
                }
            }
            if (procs.Count > 0)
            {
                procs[procs.Count - 1].Count = L.Count - procs[procs.Count - 1].Start + 1;
            }
            return procs;
        }
    }

    public class CodeModule : _CodeModule
    {
        public CodeModule(ICOMObject parentObject, object underlyingObject) : base(parentObject, underlyingObject) { }
    }

    public class CodePane : COMObject
    {
        private int[] _selection = { 1, 1, 1, 1 };

        public CodePane(ICOMObject parentObject, object underlyingObject) : base(parentObject, underlyingObject) { }

        private CodePane S { get { return (CodePane)UnderlyingObject; } }

        public CodeModule CodeModule { get { return (CodeModule)S.ParentObject; } }

        /// <summary>The selection, 1-based lines and columns.</summary>
        public void GetSelection(out int startLine, out int startColumn, out int endLine, out int endColumn)
        {
            int[] s = S._selection;
            startLine = s[0];
            startColumn = s[1];
            endLine = s[2];
            endColumn = s[3];
        }

        public void SetSelection(int startLine, int startColumn, int endLine, int endColumn)
        {
            S._selection = new[] { startLine, startColumn, endLine, endColumn };
        }
    }

    public class References : COMObject, IEnumerable<Reference>
    {
        private readonly List<Reference> _items = new List<Reference>();

        public References(ICOMObject parentObject, object underlyingObject) : base(parentObject, underlyingObject) { }

        private List<Reference> Items { get { return ((References)UnderlyingObject)._items; } }

        /// <summary>By name; an unknown name throws.</summary>
        public Reference this[object index]
        {
            get
            {
                lock (Items)
                {
                    // Lookup is by name only: a number is looked up as a null name. The VBE's
                    // References also accept a 1-based index.
                    return Items.Find(r => string.Equals(r.Name, index as string, StringComparison.OrdinalIgnoreCase))
                        ?? throw new ArgumentException("Subscript out of range: no reference named '" + index + "'", nameof(index));
                }
            }
        }

        public Reference AddFromGuid(string guid, int major, int minor)
        {
            // Major and minor are ignored, and the GUID string itself becomes Name. The VBE looks
            // the type library up in the registry, fails if it is not registered and names the
            // reference after the library.
            return Add(new Reference(this, null) { Name = guid });
        }

        public Reference AddFromFile(string fileName)
        {
            // The file is neither checked nor read: Name is the file name without its extension,
            // and a missing file shows only through IsBroken. The VBE loads the type library,
            // names the reference after it and fails when the file can't be loaded.
            return Add(new Reference(this, null) { Name = Path.GetFileNameWithoutExtension(fileName), FullPath = fileName });
        }

        private Reference Add(Reference reference)
        {
            lock (Items)
            {
                if (Items.Exists(r => string.Equals(r.Name, reference.Name, StringComparison.OrdinalIgnoreCase)))
                {
                    throw new ArgumentException("Name conflicts with existing module, project, or object library: " + reference.Name);
                }
                Items.Add(reference);
            }
            return reference;
        }

        public IEnumerator<Reference> GetEnumerator()
        {
            lock (Items)
            {
                return new List<Reference>(Items).GetEnumerator();
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Reference : COMObject
    {
        private string _name, _fullPath;

        public Reference(ICOMObject parentObject, object underlyingObject) : base(parentObject, underlyingObject) { }

        private Reference S { get { return (Reference)UnderlyingObject; } }

        public string Name { get { return S._name; } internal set { S._name = value; } }
        public string FullPath { get { return S._fullPath; } internal set { S._fullPath = value; } }

        /// <summary>A file reference whose file is gone is broken.</summary>
        public bool IsBroken { get { return S._fullPath != null && !File.Exists(S._fullPath); } }
    }

    public class Windows : COMObject
    {
        public Windows(ICOMObject parentObject, object underlyingObject) : base(parentObject, underlyingObject) { }

        public Window CreateToolWindow(AddIn AddInInst, string ProgId, string Caption, string GuidPosition, object DocObj)
        {
            // AddInInst, ProgId, GuidPosition and DocObj are ignored, and the window is not kept
            // in Windows. The VBE creates the ProgId's control in the tool window and passes it
            // back in DocObj.
            return new Window(this, null) { Caption = Caption };
        }
    }

    public class Window : COMObject
    {
        private string _caption = "";
        private bool _visible;
        private int _hWnd;

        public Window(ICOMObject parentObject, object underlyingObject) : base(parentObject, underlyingObject) { }

        private Window S { get { return (Window)UnderlyingObject; } }

        public string Caption { get { return S._caption; } set { S._caption = value; } }
        public bool Visible { get { return S._visible; } set { S._visible = value; } }
        /// <summary>The window handle; the host sets the main window's to its editor form's handle.</summary>
        public int HWnd { get { return S._hWnd; } set { S._hWnd = value; } }
    }

    public class AddIn : COMObject
    {
        public AddIn(ICOMObject parentObject, object underlyingObject) : base(parentObject, underlyingObject) { }
    }
}

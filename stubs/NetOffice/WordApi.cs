// Stand-in for NetOffice.WordApi (Word's object model as Outlook's mail editor exposes it): a
// document of text with per-character Bold and Size, the selection, live ranges and Find with the
// wildcards \x, [!x], ? and * (any run, shortest). Paragraph breaks are stored as "\r", as in Word.
using System;
using System.Collections.Generic;
using System.Text;
using NetOffice.WordApi.Enums;

namespace NetOffice.WordApi.Enums
{
    public enum WdFindWrap { wdFindStop = 0, wdFindContinue = 1, wdFindAsk = 2 }
}

namespace NetOffice.WordApi
{
    public class Document : COMObject
    {
        private readonly StringBuilder _text = new StringBuilder();
        private readonly List<bool> _bold = new List<bool>();
        private readonly List<float> _size = new List<float>();
        private Application _application;
        private EventHandler _changed;

        public Document(ICOMObject parentObject, object underlyingObject) : base(parentObject, underlyingObject) { }

        internal Document S { get { return (Document)UnderlyingObject; } }

        public Application Application { get { lock (S) { return S._application ?? (S._application = new Application(S, null)); } } }

        /// <summary>The whole text as a range.</summary>
        public Range Content { get { lock (S) { return new Range(S, null) { End = S._text.Length }; } } }

        /// <summary>Stand-in only: the formatting of the character at a 0-based offset.</summary>
        public bool Bold(int index) { lock (S) { return S._bold[index]; } }
        public float Size(int index) { lock (S) { return S._size[index]; } }

        /// <summary>Stand-in only: raised on every change of text or formatting, possibly from a worker thread.</summary>
        public event EventHandler Changed
        {
            add { lock (S) { S._changed += value; } }
            remove { lock (S) { S._changed -= value; } }
        }

        internal string GetText(int start, int end)
        {
            lock (S)
            {
                return S._text.ToString(start, end - start);
            }
        }

        /// <summary>Replaces [start, end) by text, which takes the formatting of the text it replaces
        /// (or of the character before); the selection follows. Returns the stored length.</summary>
        internal int Replace(int start, int end, string text)
        {
            text = (text ?? "").Replace("\r\n", "\r").Replace('\n', '\r');
            lock (S)
            {
                int from = start < end ? start : start > 0 ? start - 1 : -1;
                bool bold = from >= 0 && from < S._bold.Count && S._bold[from];
                float size = from >= 0 && from < S._size.Count ? S._size[from] : 11f;
                S._text.Remove(start, end - start).Insert(start, text);
                S._bold.RemoveRange(start, end - start);
                S._size.RemoveRange(start, end - start);
                for (int i = 0; i < text.Length; i++)
                {
                    S._bold.Insert(start + i, bold);
                    S._size.Insert(start + i, size);
                }
                Selection sel = Application.Selection;
                int delta = text.Length - (end - start);
                int selStart = sel.Start <= start ? sel.Start : sel.Start >= end ? sel.Start + delta : start;
                int selEnd = sel.End < start ? sel.End : sel.End >= end ? sel.End + delta : start + text.Length;
                sel.SetRange(selStart, selEnd);
            }
            OnChanged();
            return text.Length;
        }

        internal void Format(int start, int end, bool? bold, float? size)
        {
            lock (S)
            {
                for (int i = start; i < end; i++)
                {
                    S._bold[i] = bold ?? S._bold[i];
                    S._size[i] = size ?? S._size[i];
                }
            }
            OnChanged();
        }

        private void OnChanged()
        {
            S._changed?.Invoke(S, EventArgs.Empty);
        }
    }

    public class Application : COMObject
    {
        private Selection _selection;
        private bool _screenUpdating = true;

        public Application(ICOMObject parentObject, object underlyingObject) : base(parentObject, underlyingObject) { }

        private Application S { get { return (Application)UnderlyingObject; } }

        public Selection Selection { get { lock (S) { return S._selection ?? (S._selection = new Selection(S, null)); } } }
        public bool ScreenUpdating { get { return S._screenUpdating; } set { S._screenUpdating = value; } }
    }

    public class Selection : COMObject
    {
        private int _start, _end;
        private Find _find;

        public Selection(ICOMObject parentObject, object underlyingObject) : base(parentObject, underlyingObject) { }

        private Selection S { get { return (Selection)UnderlyingObject; } }

        public Document Document { get { return ((Document)S.ParentObject.ParentObject).S; } }
        public int Start { get { return S._start; } }
        public int End { get { return S._end; } }
        public Find Find { get { lock (S) { return S._find ?? (S._find = new Find(S, null)); } } }

        /// <summary>A live range over the selected text.</summary>
        public Range Range { get { return new Range(Document, null) { Start = S._start, End = S._end }; } }

        /// <summary>The selected text; setting it replaces the selected text and selects the new text.</summary>
        public string Text
        {
            get { return Document.GetText(S._start, S._end); }
            set
            {
                int start = S._start;
                SetRange(start, start + Document.Replace(start, S._end, value));
            }
        }

        /// <summary>Adds the text at the end of the selection, which widens to include it.</summary>
        public void InsertAfter(string Text)
        {
            Document.Replace(S._end, S._end, Text);
        }

        public void SetRange(int Start, int End)
        {
            S._start = Start;
            S._end = End;
        }
    }

    public class Range : COMObject
    {
        private int _start, _end;

        public Range(ICOMObject parentObject, object underlyingObject) : base(parentObject, underlyingObject) { }

        private Range S { get { return (Range)UnderlyingObject; } }
        private Document Document { get { return ((Document)S.ParentObject).S; } }

        public int Start { get { return S._start; } set { S._start = value; } }
        public int End { get { return S._end; } set { S._end = value; } }
        public Font Font { get { return new Font(S, null); } }

        /// <summary>Setting the text replaces the document's text of this range; the range then covers the new text.</summary>
        public string Text
        {
            get { return Document.GetText(S._start, S._end); }
            set { S._end = S._start + Document.Replace(S._start, S._end, value); }
        }

        internal void Format(bool? bold, float? size) { Document.Format(S._start, S._end, bold, size); }

        // Formatting of the range's first character, or of the character before an empty range.
        internal int FormatIndex { get { return S._end > S._start ? S._start : Math.Max(0, S._start - 1); } }
        internal Document Doc { get { return Document; } }
    }

    public class Font : COMObject
    {
        public Font(ICOMObject parentObject, object underlyingObject) : base(parentObject, underlyingObject) { }

        private Range R { get { return (Range)((Font)UnderlyingObject).ParentObject; } }

        /// <summary>1 bold, 0 not bold (of the range's first character).</summary>
        public int Bold
        {
            get { return R.Doc.Bold(R.FormatIndex) ? 1 : 0; }
            set { R.Format(value != 0, null); }
        }

        public float Size
        {
            get { return R.Doc.Size(R.FormatIndex); }
            set { R.Format(null, value); }
        }
    }

    public class Find : COMObject
    {
        private string _text = "";
        private bool _forward = true, _matchWildcards;
        private WdFindWrap _wrap;
        private Replacement _replacement;

        public Find(ICOMObject parentObject, object underlyingObject) : base(parentObject, underlyingObject) { }

        private Find S { get { return (Find)UnderlyingObject; } }

        public string Text { get { return S._text; } set { S._text = value ?? ""; } }
        public bool Forward { get { return S._forward; } set { S._forward = value; } }
        public WdFindWrap Wrap { get { return S._wrap; } set { S._wrap = value; } }
        public bool MatchWildcards { get { return S._matchWildcards; } set { S._matchWildcards = value; } }
        public Replacement Replacement { get { lock (S) { return S._replacement ?? (S._replacement = new Replacement(S, null)); } } }

        public void ClearFormatting() { }

        /// <summary>Searches forward from the end of the selection (wrapping to the start with
        /// wdFindContinue); on a hit the selection moves to it and the result is true.</summary>
        public bool Execute()
        {
            Selection sel = (Selection)S.ParentObject;
            Document doc = sel.Document;
            lock (doc)
            {
                string text = doc.Content.Text;
                int from = sel.End;
                int last = S._wrap == WdFindWrap.wdFindContinue ? text.Length + from : text.Length;
                for (int k = from; k < last; k++)
                {
                    int p = k % text.Length;
                    int end = S._matchWildcards ? Match(text, p, 0) : string.Compare(text, p, S._text, 0, S._text.Length, StringComparison.OrdinalIgnoreCase) == 0 && p + S._text.Length <= text.Length ? p + S._text.Length : -1;
                    if (end > p)
                    {
                        sel.SetRange(p, end);
                        return true;
                    }
                }
                return false;
            }
        }

        // End of the wildcard pattern's match from pattern index i at text position p, or -1.
        private int Match(string text, int p, int i)
        {
            string pat = S._text;
            if (i >= pat.Length)
            {
                return p;
            }
            char c = pat[i];
            if (c == '*')
            {
                for (int q = p; q <= text.Length; q++)
                {
                    int end = Match(text, q, i + 1);
                    if (end >= 0)
                    {
                        return end;
                    }
                }
                return -1;
            }
            if (p >= text.Length)
            {
                return -1;
            }
            if (c == '[')
            {
                int close = pat.IndexOf(']', i + 2);
                string set = pat.Substring(i + 1, close - i - 1);
                bool negate = set.StartsWith("!");
                bool inSet = set.Substring(negate ? 1 : 0).Replace("\\", "").IndexOf(text[p]) >= 0;
                return inSet != negate ? Match(text, p + 1, close + 1) : -1;
            }
            if (c == '\\' && i + 1 < pat.Length)
            {
                return text[p] == pat[i + 1] ? Match(text, p + 1, i + 2) : -1;
            }
            return c == '?' || text[p] == c ? Match(text, p + 1, i + 1) : -1;
        }
    }

    public class Replacement : COMObject
    {
        public Replacement(ICOMObject parentObject, object underlyingObject) : base(parentObject, underlyingObject) { }

        public void ClearFormatting() { }
    }
}

// Host example, standing in for Outlook's VBA editor window: code pane, module list, command bars as toolbars, save.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using NetOffice.OfficeApi;
using NetOffice.VBIDEApi;

namespace OutlookHost
{
    /// <summary>
    /// The VBA editor: module list, code view bound to the active code pane (caret and selection
    /// go to CodePane.SetSelection, edits to the code module), one toolbar per command bar with
    /// buttons, the "Code Window" bar as context menu, and a save command.
    /// </summary>
    public class VbeWindow : Form
    {
        private readonly VBE _vbe;
        private readonly ListBox _modules = new ListBox { Dock = DockStyle.Left, Width = 170, IntegralHeight = false };
        private readonly TextBox _code = new TextBox { Dock = DockStyle.Fill, Multiline = true, WordWrap = false, AcceptsTab = true, HideSelection = false, ScrollBars = ScrollBars.Both, Font = new Font(FontFamily.GenericMonospace, 10f) };
        private readonly Panel _bars = new Panel { Dock = DockStyle.Top, AutoSize = true };
        private string _barsShown;
        private bool _updating;

        public VbeWindow(VBE vbe)
        {
            _vbe = vbe;
            Text = "Microsoft Visual Basic for Applications - VBAProject";
            StartPosition = FormStartPosition.Manual;
            Bounds = new Rectangle(0, 0, 960, 700);
            Controls.Add(_code);
            Controls.Add(_modules);
            Controls.Add(_bars);
            _code.ContextMenuStrip = new ContextMenuStrip();
            _code.ContextMenuStrip.Opening += (s, e) => { PushSelection(); FillMenu(_code.ContextMenuStrip.Items, _vbe.CommandBars["Code Window"], true); };
            _code.KeyUp += (s, e) => PushSelection();
            _code.MouseUp += (s, e) => PushSelection();
            // Each text change goes through WriteBack, which deletes every line of the module and
            // inserts the whole text again. The real editor changes only the edited lines, so
            // line-level changes to the module look different here.
            _code.TextChanged += (s, e) => WriteBack();
            _modules.SelectedIndexChanged += (s, e) =>
            {
                if (!_updating && _modules.SelectedIndex >= 0)
                {
                    _vbe.ActiveCodePane = _vbe.ActiveVBProject.VBComponents[_modules.SelectedIndex + 1].CodeModule.CodePane;
                    RefreshAll();
                }
            };
            _vbe.Changed += (s, e) =>
            {
                if (IsHandleCreated)
                {
                    BeginInvoke((MethodInvoker)RefreshAll);
                }
            };
            Activated += (s, e) => RefreshAll();
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            _vbe.MainWindow.HWnd = Handle.ToInt32();
        }

        /// <summary>Shows the module list, the active module's code and the command bars anew.</summary>
        public void RefreshAll()
        {
            _updating = true;
            try
            {
                VBComponent[] comps = _vbe.ActiveVBProject.VBComponents.ToArray();
                string[] names = comps.Select(c => c.Name + (c.Saved ? "" : " *")).ToArray();
                if (!names.SequenceEqual(_modules.Items.Cast<string>()))
                {
                    _modules.Items.Clear();
                    _modules.Items.AddRange(names);
                }
                CodePane pane = _vbe.ActiveCodePane;
                _modules.SelectedIndex = pane == null ? -1 : Array.FindIndex(comps, c => c.Name == pane.CodeModule.Name);
                string code = pane == null ? "" : pane.CodeModule.Lines(1, pane.CodeModule.CountOfLines);
                if (Normal(_code.Text) != Normal(code))
                {
                    _code.Text = code;
                    if (pane != null)
                    {
                        pane.GetSelection(out int sl, out int sc, out int el, out int ec);
                        int start = Index(sl, sc);
                        _code.Select(start, Math.Max(0, Index(el, ec) - start));
                    }
                }
                RefreshBars();
            }
            finally
            {
                _updating = false;
            }
        }

        private void RefreshBars()
        {
            CommandBar[] bars = _vbe.CommandBars.Where(b => b.Name != "Code Window" && b.Controls.Any()).ToArray();
            // Bars are shown whatever their Visible setting, while the real editor hides command
            // bars whose Visible is false.
            string shown = string.Join("|", bars.Select(b => b.Name + ":" + string.Join(",", b.Controls.Select(c => c.Caption + "/" + new CommandBarButton(c, c.UnderlyingObject).ShortcutText))));
            if (shown == _barsShown)
            {
                return;
            }
            _barsShown = shown;
            _bars.Controls.Clear();
            ToolStrip std = new ToolStrip { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden };
            std.Items.Add("Speichern", null, (s, e) => { foreach (VBComponent c in _vbe.ActiveVBProject.VBComponents) { c.Save(); } });
            foreach (CommandBar bar in bars)
            {
                ToolStrip strip = new ToolStrip { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden, LayoutStyle = ToolStripLayoutStyle.Flow };
                strip.Items.Add(new ToolStripLabel(bar.Name + ":") { ForeColor = Color.Gray });
                FillMenu(strip.Items, bar, false);
                _bars.Controls.Add(strip);
            }
            _bars.Controls.Add(std);
        }

        private void FillMenu(ToolStripItemCollection items, CommandBar bar, bool menu)
        {
            if (menu)
            {
                items.Clear();
            }
            foreach (CommandBarControl ctl in bar?.Controls ?? Enumerable.Empty<CommandBarControl>())
            {
                CommandBarButton button = new CommandBarButton(ctl, ctl.UnderlyingObject);
                ToolStripItem item = menu
                    ? new ToolStripMenuItem(button.Caption) { ShortcutKeyDisplayString = button.ShortcutText }
                    : new ToolStripButton(button.Caption) { ToolTipText = button.Caption + (button.ShortcutText == "" ? "" : " (" + button.ShortcutText + ")") };
                item.Click += (s, e) => { PushSelection(); button.Execute(); };
                items.Add(item);
            }
        }

        // The caret/selection of the code view as the pane's 1-based lines and columns.
        private void PushSelection()
        {
            if (_updating || _vbe.ActiveCodePane == null)
            {
                return;
            }
            int start = _code.SelectionStart, end = start + _code.SelectedText.Length;
            string text = _code.Text;
            _vbe.ActiveCodePane.SetSelection(Line(text, start), Column(text, start), Line(text, end), Column(text, end));
        }

        // Writes an edit of the code view back into the active code module.
        private void WriteBack()
        {
            CodePane pane = _vbe.ActiveCodePane;
            if (_updating || pane == null)
            {
                return;
            }
            CodeModule module = pane.CodeModule;
            if (module.CountOfLines > 0)
            {
                module.DeleteLines(1, module.CountOfLines);
            }
            module.InsertLines(1, Normal(_code.Text).Replace("\n", "\r\n"));
        }

        private static string Normal(string text)
        {
            return text.Replace("\r\n", "\n");
        }

        private static int Line(string text, int index)
        {
            return text.Take(index).Count(c => c == '\n') + 1;
        }

        private static int Column(string text, int index)
        {
            return index - (index == 0 ? 0 : text.LastIndexOf('\n', index - 1) + 1) + 1;
        }

        private int Index(int line, int column)
        {
            string text = _code.Text;
            int pos = 0;
            for (int l = 1; l < line && pos >= 0; l++)
            {
                pos = text.IndexOf('\n', pos) + 1;
                if (pos == 0)
                {
                    return text.Length;
                }
            }
            return Math.Min(text.Length, pos + column - 1);
        }
    }
}

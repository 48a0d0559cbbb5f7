// Host example, standing in for Outlook's mail inspector: the Word document of the mail and the add-in's ribbon buttons.
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using NetOffice.OfficeApi;
using Document = NetOffice.WordApi.Document;
using Range = NetOffice.WordApi.Range;

namespace OutlookHost
{
    /// <summary>
    /// The mail window: the body (the Word document, bold and size shown; selection and edits go
    /// to the document) below one button per ribbon button of the add-in's GetCustomUI.
    /// </summary>
    public class MailWindow : Form
    {
        private readonly Document _doc;
        private readonly RichTextBox _body = new RichTextBox { Dock = DockStyle.Fill, HideSelection = false, Font = new Font(FontFamily.GenericSansSerif, 11f) };
        private bool _updating, _writing;

        public MailWindow(Document doc, IRibbonExtensibility addIn, object context)
        {
            _doc = doc;
            Text = "Nachricht (HTML)";
            StartPosition = FormStartPosition.Manual;
            Bounds = new Rectangle(970, 0, 620, 560);
            FlowLayoutPanel ribbon = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            string customUI = addIn.GetCustomUI("Microsoft.Outlook.Mail.Compose");
            if (!string.IsNullOrEmpty(customUI))
            {
                XmlDocument xml = new XmlDocument();
                xml.LoadXml(customUI);
                foreach (XmlElement element in xml.GetElementsByTagName("button", xml.DocumentElement.NamespaceURI))
                {
                    RibbonControl control = new RibbonControl { Id = element.GetAttribute("id"), Tag = element.GetAttribute("tag"), Context = context };
                    string onAction = element.GetAttribute("onAction");
                    Button button = new Button { Text = element.GetAttribute("label"), AutoSize = true };
                    button.Click += (s, e) => addIn.GetType().GetMethod(onAction).Invoke(addIn, new object[] { control });
                    ribbon.Controls.Add(button);
                }
            }
            Controls.Add(_body);
            Controls.Add(ribbon);
            // Mono raises SelectionChanged before the new length is set: read it afterwards.
            _body.SelectionChanged += (s, e) =>
            {
                if (!_updating && IsHandleCreated)
                {
                    BeginInvoke((MethodInvoker)PushSelection);
                }
            };
            _body.TextChanged += (s, e) => WriteBack();
            _doc.Changed += (s, e) =>
            {
                // The window's own edits (on its thread) are shown already.
                if (IsHandleCreated && !(_writing && !InvokeRequired))
                {
                    BeginInvoke((MethodInvoker)RefreshBody);
                }
            };
            RefreshBody();
        }

        /// <summary>Shows the document's text with its bold and size, and its selection, read under the
        /// document's lock so that a change from a worker thread can't come in between.</summary>
        public void RefreshBody()
        {
            _updating = true;
            try
            {
                lock (_doc.UnderlyingObject)
                {
                    string text = _doc.Content.Text;
                    // Mono's RichTextBox keeps a stale caret across a new Text, and SelectionFont then throws.
                    _body.Select(0, 0);
                    _body.Text = text.Replace('\r', '\n');
                    for (int start = 0, i = 1; i <= text.Length; i++)
                    {
                        if (i == text.Length || _doc.Bold(i) != _doc.Bold(start) || _doc.Size(i) != _doc.Size(start))
                        {
                            _body.Select(start, i - start);
                            _body.SelectionFont = new Font(_body.Font.FontFamily, _doc.Size(start), _doc.Bold(start) ? FontStyle.Bold : FontStyle.Regular);
                            start = i;
                        }
                    }
                    NetOffice.WordApi.Selection sel = _doc.Application.Selection;
                    _body.Select(sel.Start, sel.End - sel.Start);
                }
            }
            finally
            {
                _updating = false;
            }
        }

        private void PushSelection()
        {
            if (!_updating)
            {
                _doc.Application.Selection.SetRange(_body.SelectionStart, _body.SelectionStart + _body.SelectedText.Length);
            }
        }

        // A typed edit replaces the changed middle of the text, so the formatting around it stays.
        private void WriteBack()
        {
            if (_updating)
            {
                return;
            }
            string old = _doc.Content.Text, now = _body.Text.Replace('\n', '\r');
            int p = 0, s = 0;
            while (p < old.Length && p < now.Length && old[p] == now[p])
            {
                p++;
            }
            while (s < old.Length - p && s < now.Length - p && old[old.Length - 1 - s] == now[now.Length - 1 - s])
            {
                s++;
            }
            _writing = true;
            try
            {
                Range range = _doc.Content;
                range.Start = p;
                range.End = old.Length - s;
                range.Text = now.Substring(p, now.Length - s - p);
            }
            finally
            {
                _writing = false;
            }
            PushSelection();
        }

        private class RibbonControl : IRibbonControl
        {
            public string Id { get; set; }
            public string Tag { get; set; }
            public object Context { get; set; }
        }
    }
}

/*
 * A chat window that puts each question to an OpenAIApiClient on a background thread and writes
 * the exchange into a read-only history box. The settings feed both the client (key, organisation,
 * default code engine) and the window (saved position, translated captions). Send shows the
 * prompt, locks the send button and starts a worker. Every result reaches the controls only
 * through BeginInvoke, and Finish runs last: it records the exchange, shows the full answer or an
 * error, and unlocks the button. The public properties only pass values on to the client or to the
 * next Send.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace SDOpenAI
{
    /// <summary>
    /// The chat window: the history, an input box and a send button. Each exchange that succeeds is
    /// added to the client's conversation, so later questions are asked in its context.
    /// </summary>
    public class frmOpenAI : Form
    {
        private LorbeLia.Setting _settings;
        private TextBox txtHistory;
        private TextBox txtInput;
        private Button btnSend;
        private bool _streamResults = false;

        public frmOpenAI(LorbeLia.Setting settings)
        {
            _settings = settings;
            // The client is created before any control, so the setters below can reach it as soon
            // as the window is constructed. It starts with the default code engine from the
            // settings.
            Client = new OpenAIApiClient(settings.OpenAIApiKey, settings.OpenAIOrganisation);
            Client.Engine = settings.OpenAIDefaultCodeEngine;

            txtHistory = new TextBox() { Name = "txtHistory", Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill, BackColor = SystemColors.Window };
            txtInput = new TextBox() { Name = "txtInput", Multiline = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };
            btnSend = new Button() { Name = "btnSend", Text = "Senden", Dock = DockStyle.Right, Width = 90 };
            btnSend.Click += btnSend_Click;
            Panel panelInput = new Panel() { Dock = DockStyle.Bottom, Height = 70, Padding = new Padding(0, 4, 0, 0) };
            panelInput.Controls.Add(txtInput);
            panelInput.Controls.Add(btnSend);
            Controls.Add(txtHistory);
            Controls.Add(panelInput);

            Name = "frmOpenAI";
            Text = "OpenAI Chat";
            Padding = new Padding(6);
            Load += frmOpenAI_Load;
            FormClosing += frmOpenAI_FormClosing;
        }

        public OpenAIApiClient Client { get; private set; }

        public string OpenAI_APIKey
        {
            set { Client.ApiKey = value; }
        }

        public string OpenAI_ApiOrganisation
        {
            set { Client.Organisation = value; }
        }

        /// <summary>
        /// Read at every Send. It is copied to Client.UseStream for that request, and in Finish it
        /// decides whether the whole answer is appended, so a change takes effect with the next
        /// question.
        /// </summary>
        public bool StreamResults
        {
            set { _streamResults = value; }
        }

        /// <summary>Shows the prompt in the history and sends it at once.</summary>
        public void StartProcessWithPrompt(string prompt)
        {
            // Unlike a click, this neither trims the prompt nor checks it for being empty. The
            // answer reaches the history through BeginInvoke, which needs the window's handle to
            // exist.
            Send(prompt);
        }

        private void frmOpenAI_Load(object sender, EventArgs e)
        {
            _settings.RestoreFormPosition(this);
            if (!string.IsNullOrEmpty(_settings.LanguageFile))
            {
                Text = _settings.Translate(Name + "_Text", Text);
                _settings.Translate(btnSend, Name);
            }
            // The prompts the conversation starts with, such as the selected code, are shown as sent ones.
            foreach (string prompt in Client.Prompts)
            {
                ShowPrompt(prompt);
            }
        }

        private void frmOpenAI_FormClosing(object sender, FormClosingEventArgs e)
        {
            _settings.SaveFormPosition(this);
        }

        private void btnSend_Click(object sender, EventArgs e)
        {
            // Surrounding whitespace is dropped. Blank input sends nothing and leaves the input
            // box as it was.
            string sPrompt = txtInput.Text.Trim();
            if (!string.IsNullOrEmpty(sPrompt))
            {
                txtInput.Text = "";
                Send(sPrompt);
            }
        }

        private void Send(string prompt)
        {
            ShowPrompt(prompt);
            // The label is written before the request starts, so streamed chunks, and later the
            // full answer or the error, follow it on the same line.
            AppendText(Environment.NewLine + Environment.NewLine + "OpenAI: ");
            // The button stays disabled until Finish runs, so one window has at most one request
            // under way at a time.
            btnSend.Enabled = false;
            Client.UseStream = _streamResults;

            // GetCompletionResult blocks until the answer is complete, so it runs here instead of
            // on the UI thread. The worker touches controls only through OnUiThread.
            Thread worker = new Thread(delegate ()
            {
                OpenAIResponse response = Client.GetCompletionResult(prompt, delegate (int index, string chunk)
                {
                    // Only chunks with index 0 are shown; chunks with any other index are dropped.
                    if (index == 0)
                    {
                        OnUiThread(delegate { AppendText(chunk); });
                    }
                });
                // BeginInvoke calls run on the UI thread in the order they are posted, so Finish
                // runs after every chunk posted above has been appended.
                OnUiThread(delegate { Finish(prompt, response); });
            });
            // A background thread does not keep the process alive if the application exits while
            // an answer is still awaited.
            worker.IsBackground = true;
            worker.Start();
        }

        private void Finish(string prompt, OpenAIResponse response)
        {
            if (response != null)
            {
                // The exchange is added only after a non-null response, so a failed question
                // leaves nothing in the conversation and is not part of the context of the next
                // one.
                Client.InsertPrompt(prompt);
                Client.InsertAnswer(response.ToString());
                // With streaming, the text was already shown chunk by chunk, and appending it
                // again would print it twice.
                if (!_streamResults)
                {
                    AppendText(response.ToString());
                }
            }
            else
            {
                // Shows the last entry of Client.Errors, or nothing after the label when that list
                // is empty.
                AppendText("Fehler: " + (Client.Errors.Count > 0 ? Client.Errors[Client.Errors.Count - 1] : ""));
            }
            btnSend.Enabled = true;
            txtInput.Focus();
        }

        private void ShowPrompt(string prompt)
        {
            // A blank line separates the prompt from earlier text; the very first entry starts at
            // the top without one.
            AppendText((txtHistory.TextLength > 0 ? Environment.NewLine + Environment.NewLine : "") + "Sie: " + prompt);
        }

        private void AppendText(string text)
        {
            // "\r\n" is first reduced to "\n" so that the second Replace can expand every break to
            // Environment.NewLine without doubling it. For example, "a\r\nb" and "a\nb" both end
            // as "a\r\nb" on Windows. A lone "\r" is left as it is.
            txtHistory.AppendText(text.Replace("\r\n", "\n").Replace("\n", Environment.NewLine));
        }

        private void OnUiThread(MethodInvoker action)
        {
            try
            {
                // Skips the post once the window is disposed. If the window closes between this
                // check and BeginInvoke, the exception is caught below.
                if (!IsDisposed)
                {
                    BeginInvoke(action);
                }
            }
            catch (Exception ex)
            {
                // The window was closed while the answer was on its way.
                _settings.LogEvent("frmOpenAI: " + ex.Message);
            }
        }
    }
}

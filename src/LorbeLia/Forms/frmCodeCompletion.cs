/*
 * Shows code from an OpenAI background task in a Scintilla editor. Buttons copy the code, hand it
 * to AddInHelpers.ReplaceCode, or cycle through the task's alternative answers. Setting
 * CurrentTask resets the cycle to the first answer and enables replacing.
 * SetSwitchCodeButtonVisible reads the answer count once, so it needs a call after the answers are
 * in. The progress bar and switch button methods may be called from worker threads, and they
 * repost themselves onto the UI thread.
 */
using System;
using System.Windows.Forms;

namespace LorbeLia.Forms
{
    public partial class frmCodeCompletion : DevExpress.XtraEditors.XtraForm
    {
        private Setting _clsSettings;
        /// <summary>
        /// Written only through CurrentTask, so the replace button stays in step with it.
        /// </summary>
        private SDOpenAI.OpenAIBackgroundTask _currentTask;
        /// <summary>
        /// Position in _currentTask.Answers of the answer the switch button showed last.
        /// </summary>
        private int _answerIndex;

        public frmCodeCompletion(Setting settings)
        {
            InitializeComponent();
            this._clsSettings = settings;
        }

        public ScintillaNET.Scintilla CodeControl
        {
            get { return this.codeControl; }
        }

        /// <summary>
        /// The task whose answer is shown. Without a task there is no selection to replace, so the
        /// replace button is only enabled while a task is set.
        /// </summary>
        public SDOpenAI.OpenAIBackgroundTask CurrentTask
        {
            get { return _currentTask; }
            set
            {
                _currentTask = value;
                // A new task always restarts the cycle, so the next switch shows index 1.
                _answerIndex = 0;
                this.btnReplaceCode.Enabled = value != null;
            }
        }

        public void SetProgressbarVisible(bool bVisible)
        {
            // Called from worker threads as well; BeginInvoke keeps the order with the other
            // posted calls (AssigneCodeToCompletionForm).
            if (this.InvokeRequired)
            {
                this.BeginInvoke((MethodInvoker)delegate { SetProgressbarVisible(bVisible); });
                return;
            }
            this.progressBar.Visible = bVisible;
        }

        public void SetSwitchCodeButtonVisible()
        {
            if (this.InvokeRequired)
            {
                // Same reposting as SetProgressbarVisible. The check then runs on the UI thread
                // against the task set at that moment.
                this.BeginInvoke((MethodInvoker)SetSwitchCodeButtonVisible);
                return;
            }
            // Shown only for two or more answers, since cycling one answer would show the same
            // text.
            this.btnSwitchCode.Visible = _currentTask != null && _currentTask.Answers.Count > 1;
        }

        public void CopyCode()
        {
            // An empty editor leaves the clipboard untouched, because Clipboard.SetText rejects an
            // empty string.
            if (!string.IsNullOrEmpty(this.codeControl.Text))
            {
                Clipboard.SetText(this.codeControl.Text);
            }
        }

        private void frmCodeCompletion_Load(object sender, EventArgs e)
        {
            this._clsSettings.RestoreFormPosition(this);

            // Without a language file the designer's German captions stay as they are.
            if (!string.IsNullOrEmpty(this._clsSettings.LanguageFile))
            {
                this.Text = this._clsSettings.Translate(this.Name + "_Text", this.Text);
                this._clsSettings.Translate(this.btnReplaceCode, this.Name);
                this._clsSettings.Translate(this.btnCopyCode, this.Name);
                this._clsSettings.Translate(this.btnSwitchCode, this.Name);
            }
        }

        private void frmCodeCompletion_FormClosing(object sender, FormClosingEventArgs e)
        {
            this._clsSettings.SaveFormPosition(this);
        }

        private void btnReplaceCode_Click(object sender, EventArgs e)
        {
            // The button is enabled only while CurrentTask is set, so a task is always present
            // here.
            AddInHelpers.ReplaceCode(this, this._clsSettings);
        }

        private void btnCopyCode_Click(object sender, EventArgs e)
        {
            try
            {
                this.CopyCode();
            }
            catch (System.Exception ex)
            {
                // Clipboard failures are shown to the user instead of escaping the click handler.
                this._clsSettings.ShowError(ex);
            }
        }

        private void btnSwitchCode_Click(object sender, EventArgs e)
        {
            // Shows the next answer of the task, starting again with the first after the last.
            if (_currentTask != null && _currentTask.Answers.Count > 0)
            {
                // Example: with 3 answers and index 2, (2 + 1) % 3 gives 0, back to the first
                // answer.
                _answerIndex = (_answerIndex + 1) % _currentTask.Answers.Count;
                this.codeControl.Text = _currentTask.Answers[_answerIndex];
            }
        }
    }
}

using System;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ZallaFen
{
    /// <summary>
    /// A small "please wait" window. Shown modally it runs its action on a worker and closes itself
    /// when the action ends; ShowWaitForm/CloseForm show one without an action.
    /// </summary>
    public class frmWaitForm : Form
    {
        private static frmWaitForm _waitForm;

        private readonly Action<string> _action;
        private readonly string _argument;
        private Exception _actionError;

        public frmWaitForm(Action<string> action, string argument, string waitMessage, string caption)
        {
            _action = action;
            _argument = argument;

            Label lblMessage = new Label();
            lblMessage.Text = waitMessage;
            lblMessage.TextAlign = ContentAlignment.MiddleCenter;
            lblMessage.Dock = DockStyle.Fill;

            ProgressBar progressBar = new ProgressBar();
            progressBar.Style = ProgressBarStyle.Marquee;
            progressBar.Dock = DockStyle.Bottom;
            progressBar.Height = 18;

            Controls.Add(lblMessage);
            Controls.Add(progressBar);

            Text = caption;
            ClientSize = new Size(320, 80);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            TopMost = true;
        }

        /// <summary>
        /// Shows a wait window without an action until CloseForm; a window shown before is closed.
        /// </summary>
        public static void ShowWaitForm(string caption, string waitMessage)
        {
            CloseForm();

            _waitForm = new frmWaitForm(null, null, waitMessage, caption);
            _waitForm.Show();
            _waitForm.Refresh();
        }

        public static void CloseForm()
        {
            if (_waitForm != null)
            {
                _waitForm.Close();
                _waitForm = null;
            }
        }

        /// <summary>
        /// Shows the window until the action has run; an exception of the action is thrown again
        /// here, after the window has closed.
        /// </summary>
        public new DialogResult ShowDialog()
        {
            DialogResult result = base.ShowDialog();

            if (_actionError != null)
            {
                ExceptionDispatchInfo.Capture(_actionError).Throw();
            }

            return result;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            if (_action != null)
            {
                Task.Factory.StartNew(() => _action(_argument)).ContinueWith(task =>
                {
                    if (task.Exception != null)
                    {
                        _actionError = task.Exception.InnerException;
                    }

                    BeginInvoke((MethodInvoker)Close);
                });
            }
        }
    }
}

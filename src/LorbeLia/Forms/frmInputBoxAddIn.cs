using System;
using System.Windows.Forms;

namespace LorbeLia.Forms
{
    public partial class frmInputBoxAddIn : DevExpress.XtraEditors.XtraForm
    {
        public frmInputBoxAddIn(Setting settings)
        {
            InitializeComponent();
            // Translated here rather than on Load, so a Caption set by the caller is kept.
            if (!string.IsNullOrEmpty(settings.LanguageFile))
            {
                this.Text = settings.Translate(this.Name + "_Text", this.Text);
                settings.Translate(this.btnOK, this.Name);
                settings.Translate(this.btnCancel, this.Name);
            }
        }

        public string Prompt
        {
            set { this.lblPrompt.Text = value; }
        }

        public string Caption
        {
            set { this.Text = value; }
        }

        /// <summary>
        /// The entered text after OK, "" after Cancel or closing the window.
        /// </summary>
        public string Result
        {
            get { return this.DialogResult == DialogResult.OK ? this.textBoxValue.Text : ""; }
        }
    }
}

/*
 * Displays the add-in's name, version, license key and company in a fixed dialog, translating the
 * captions first when a language file is set. The values are read from Setting at every load, so
 * the dialog shows the license state of that moment.
 */
using System;
using System.Windows.Forms;

namespace LorbeLia.Forms
{
    public partial class frmProgramInfo : DevExpress.XtraEditors.XtraForm
    {
        private Setting _clsSettings;

        public frmProgramInfo(Setting settings)
        {
            InitializeComponent();
            this._clsSettings = settings;
        }

        private void frmProgramInfo_Load(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(this._clsSettings.LanguageFile))
            {
                this.Text = this._clsSettings.Translate(this.Name + "_Text", this.Text);
                this._clsSettings.Translate(this.lblVersionCaption, this.Name);
                this._clsSettings.Translate(this.lblLicenseCaption, this.Name);
                this._clsSettings.Translate(this.lblCompanyCaption, this.Name);
                this._clsSettings.Translate(this.btnOK, this.Name);
            }

            // During the trial LicenseKey holds "DEMO - <end date>" and there is no company.
            this.lblName.Text = Setting.AddInDisplayName(this._clsSettings.AddInName);
            // AddInVersion is static and shared by all Setting instances, while the license fields
            // come from this settings object.
            this.lblVersion.Text = Setting.AddInVersion.ToString();
            this.lblLicense.Text = this._clsSettings.LicenseKey;
            this.lblCompany.Text = this._clsSettings.LicenseCompanyName;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}

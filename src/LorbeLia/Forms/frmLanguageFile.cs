/*
 * Lets the user edit an add-in's text file and ribbon XML in two plain text tabs and write both
 * back. The constructor derives both paths from the add-in folder and the given name. Loading
 * fills each tab only if its file exists. Saving writes both files, creating a missing one, and
 * then closes the form. Read or write errors go to the settings' ShowError and leave the form
 * open.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using ZallaFen;

namespace LorbeLia.Forms
{
    public partial class frmLanguageFile : DevExpress.XtraEditors.XtraForm
    {
        private Setting _clsSettings;
        private string _lngFile;
        private string _xmlFile;
        private string _name;

        /// <summary>
        /// Edits the pair name.lng (texts) and name.xml (ribbon) in the add-in folder.
        /// </summary>
        public frmLanguageFile(Setting settings, string name)
        {
            InitializeComponent();
            this._clsSettings = settings;
            // Both paths share this base, so the .lng and .xml files always belong to the same
            // name.
            string strBase = Routines.AddSlashToPath(settings.AddInPath, true) + name;
            this._lngFile = strBase + ".lng";
            this._xmlFile = strBase + ".xml";
            this._name = name;
        }

        private void frmLanguageFile_Load(object sender, EventArgs e)
        {
            this._clsSettings.RestoreFormPosition(this);

            try
            {
                if (!string.IsNullOrEmpty(this._clsSettings.LanguageFile))
                {
                    this.Text = this._clsSettings.Translate(this.Name + "_Text", this.Text);
                    this._clsSettings.Translate(this.tabPageLng, this.Name);
                    this._clsSettings.Translate(this.tabPageXml, this.Name);
                    this._clsSettings.Translate(this.btnSave, this.Name);
                }
                // The name is appended after translating, so the translation key sees only the
                // fixed caption.
                this.Text = this.Text + " - " + this._name;

                // Both files are code page 1252, as frmSettings writes them.
                if (File.Exists(this._lngFile))
                {
                    // A missing file leaves its tab empty rather than raising an error.
                    this.textBoxLng.Text = ReadFile(this._lngFile);
                }
                if (File.Exists(this._xmlFile))
                {
                    this.textBoxXml.Text = ReadFile(this._xmlFile);
                }
            }
            catch (System.Exception ex)
            {
                this._clsSettings.ShowError(ex);
            }
        }

        /// <summary>
        /// Example: "a\nb\r\nc" becomes "a\r\nb\r\nc". Turning CRLF into LF first keeps existing
        /// pairs from becoming CR CR LF.
        /// </summary>
        private static string ReadFile(string strPath)
        {
            // A multi-line TextBox shows separate lines only for CRLF.
            return File.ReadAllText(strPath, Encoding.GetEncoding(1252)).Replace("\r\n", "\n").Replace("\n", "\r\n");
        }

        private void frmLanguageFile_FormClosing(object sender, FormClosingEventArgs e)
        {
            this._clsSettings.SaveFormPosition(this);
        }

        /// <summary>
        /// An empty tab still writes its file, so saving creates an empty file where none existed.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                // The texts are read once per session (Translate, GetCustomUI), so the saved
                // files take effect after a restart.
                File.WriteAllText(this._lngFile, this.textBoxLng.Text, Encoding.GetEncoding(1252));
                File.WriteAllText(this._xmlFile, this.textBoxXml.Text, Encoding.GetEncoding(1252));
                // Reached only after both writes succeed. If the second write fails, the .lng file
                // is already replaced and the form stays open.
                this.Close();
            }
            catch (System.Exception ex)
            {
                this._clsSettings.ShowError(ex);
            }
        }
    }
}

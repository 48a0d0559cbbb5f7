/*
 * Shows the properties of any given object in a PropertyGrid. The caption is translated when a
 * language file is set and, for a VBE code module, followed by the module name. The window
 * position is restored on load and saved on closing.
 */
using System;
using System.Windows.Forms;

namespace LorbeLia.Forms
{
    public partial class frmObjectProperties : DevExpress.XtraEditors.XtraForm
    {
        private Setting _clsSettings;
        private object _context;

        public frmObjectProperties(Setting settings, object context)
        {
            InitializeComponent();
            this._clsSettings = settings;
            this._context = context;
            // The grid is bound in the constructor, before the form is shown. A null context
            // leaves the grid empty.
            this.propertyGrid.SelectedObject = context;
        }

        private void frmObjectProperties_Load(object sender, EventArgs e)
        {
            this._clsSettings.RestoreFormPosition(this);

            if (!string.IsNullOrEmpty(this._clsSettings.LanguageFile))
            {
                this.Text = this._clsSettings.Translate(this.Name + "_Text", this.Text);
            }

            // The module name is added after the translation, so the id keeps a fixed text.
            ZallaFen.VBE.VBECodeModule cmCls = this._context as ZallaFen.VBE.VBECodeModule;
            if (cmCls != null)
            {
                this.Text = this.Text + " - " + cmCls.ModuleName;
            }
        }

        private void frmObjectProperties_FormClosing(object sender, FormClosingEventArgs e)
        {
            this._clsSettings.SaveFormPosition(this);
        }
    }
}

namespace LorbeLia.Forms
{
    partial class frmLanguageFile
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.Windows.Forms.TextBox NewEditor(string name, System.Windows.Forms.TabPage page)
        {
            System.Windows.Forms.TextBox txt = new System.Windows.Forms.TextBox();
            txt.Dock = System.Windows.Forms.DockStyle.Fill;
            txt.Font = new System.Drawing.Font("Consolas", 10F);
            txt.MaxLength = 0;
            txt.Multiline = true;
            txt.Name = name;
            txt.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            txt.WordWrap = false;
            page.Controls.Add(txt);
            return txt;
        }

        private void InitializeComponent()
        {
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabPageLng = new System.Windows.Forms.TabPage();
            this.tabPageXml = new System.Windows.Forms.TabPage();
            this.panelBottom = new System.Windows.Forms.Panel();
            this.btnSave = new System.Windows.Forms.Button();
            this.tabControl.SuspendLayout();
            this.panelBottom.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.tabPageLng);
            this.tabControl.Controls.Add(this.tabPageXml);
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl.Name = "tabControl";
            this.tabControl.TabIndex = 0;
            this.tabPageLng.Name = "tabPageLng";
            this.tabPageLng.Text = "Texte (.lng)";
            this.tabPageXml.Name = "tabPageXml";
            this.tabPageXml.Text = "Ribbon (.xml)";
            this.textBoxLng = NewEditor("textBoxLng", this.tabPageLng);
            this.textBoxXml = NewEditor("textBoxXml", this.tabPageXml);
            // 
            // panelBottom
            // 
            this.panelBottom.Controls.Add(this.btnSave);
            this.panelBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelBottom.Name = "panelBottom";
            this.panelBottom.Size = new System.Drawing.Size(700, 40);
            // 
            // btnSave
            // 
            this.btnSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSave.Location = new System.Drawing.Point(605, 8);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(85, 25);
            this.btnSave.TabIndex = 1;
            this.btnSave.Text = "Speichern";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // frmLanguageFile
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(700, 500);
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.panelBottom);
            this.Name = "frmLanguageFile";
            this.Text = "Sprachdatei";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmLanguageFile_FormClosing);
            this.Load += new System.EventHandler(this.frmLanguageFile_Load);
            this.tabControl.ResumeLayout(false);
            this.panelBottom.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage tabPageLng;
        private System.Windows.Forms.TabPage tabPageXml;
        private System.Windows.Forms.TextBox textBoxLng;
        private System.Windows.Forms.TextBox textBoxXml;
        private System.Windows.Forms.Panel panelBottom;
        private System.Windows.Forms.Button btnSave;
    }
}

namespace LorbeLia.Forms
{
    partial class frmProgramInfo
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

        private System.Windows.Forms.Label NewLabel(string name, string text, int x, int y, int width)
        {
            System.Windows.Forms.Label lbl = new System.Windows.Forms.Label();
            lbl.AutoEllipsis = true;
            lbl.Location = new System.Drawing.Point(x, y);
            lbl.Name = name;
            lbl.Size = new System.Drawing.Size(width, 20);
            lbl.Text = text;
            this.Controls.Add(lbl);
            return lbl;
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.lblName = NewLabel("lblName", "", 15, 15, 370);
            this.lblName.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold);
            this.lblName.Height = 26;
            this.lblVersionCaption = NewLabel("lblVersionCaption", "Version:", 15, 55, 90);
            this.lblVersion = NewLabel("lblVersion", "", 110, 55, 275);
            this.lblLicenseCaption = NewLabel("lblLicenseCaption", "Lizenz:", 15, 80, 90);
            this.lblLicense = NewLabel("lblLicense", "", 110, 80, 275);
            this.lblCompanyCaption = NewLabel("lblCompanyCaption", "Firma:", 15, 105, 90);
            this.lblCompany = NewLabel("lblCompany", "", 110, 105, 275);
            // 
            // btnOK
            // 
            this.btnOK = new System.Windows.Forms.Button();
            this.btnOK.Location = new System.Drawing.Point(310, 140);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 25);
            this.btnOK.TabIndex = 0;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            this.Controls.Add(this.btnOK);
            // 
            // frmProgramInfo
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(400, 180);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmProgramInfo";
            this.Text = "Programminfo";
            this.Load += new System.EventHandler(this.frmProgramInfo_Load);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label lblName;
        private System.Windows.Forms.Label lblVersionCaption;
        private System.Windows.Forms.Label lblVersion;
        private System.Windows.Forms.Label lblLicenseCaption;
        private System.Windows.Forms.Label lblLicense;
        private System.Windows.Forms.Label lblCompanyCaption;
        private System.Windows.Forms.Label lblCompany;
        private System.Windows.Forms.Button btnOK;
    }
}

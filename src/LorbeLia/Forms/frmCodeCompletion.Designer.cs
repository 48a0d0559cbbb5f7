namespace LorbeLia.Forms
{
    partial class frmCodeCompletion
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

        private void InitializeComponent()
        {
            this.codeControl = new ScintillaNET.Scintilla();
            this.panelTop = new System.Windows.Forms.FlowLayoutPanel();
            this.btnReplaceCode = new System.Windows.Forms.Button();
            this.btnCopyCode = new System.Windows.Forms.Button();
            this.btnSwitchCode = new System.Windows.Forms.Button();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.panelTop.SuspendLayout();
            this.SuspendLayout();
            // 
            // codeControl
            // 
            this.codeControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.codeControl.Font = new System.Drawing.Font("Consolas", 10F);
            this.codeControl.Name = "codeControl";
            this.codeControl.TabIndex = 0;
            // 
            // panelTop
            // 
            this.panelTop.AutoSize = true;
            this.panelTop.Controls.Add(this.btnReplaceCode);
            this.panelTop.Controls.Add(this.btnCopyCode);
            this.panelTop.Controls.Add(this.btnSwitchCode);
            this.panelTop.Controls.Add(this.progressBar);
            this.panelTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelTop.Name = "panelTop";
            this.panelTop.TabIndex = 1;
            // 
            // btnReplaceCode
            // 
            this.btnReplaceCode.Enabled = false;
            this.btnReplaceCode.Name = "btnReplaceCode";
            this.btnReplaceCode.Size = new System.Drawing.Size(110, 25);
            this.btnReplaceCode.TabIndex = 0;
            this.btnReplaceCode.Text = "Code übernehmen";
            this.btnReplaceCode.UseVisualStyleBackColor = true;
            this.btnReplaceCode.Click += new System.EventHandler(this.btnReplaceCode_Click);
            // 
            // btnCopyCode
            // 
            this.btnCopyCode.Name = "btnCopyCode";
            this.btnCopyCode.Size = new System.Drawing.Size(90, 25);
            this.btnCopyCode.TabIndex = 1;
            this.btnCopyCode.Text = "Kopieren";
            this.btnCopyCode.UseVisualStyleBackColor = true;
            this.btnCopyCode.Click += new System.EventHandler(this.btnCopyCode_Click);
            // 
            // btnSwitchCode
            // 
            this.btnSwitchCode.Name = "btnSwitchCode";
            this.btnSwitchCode.Size = new System.Drawing.Size(90, 25);
            this.btnSwitchCode.TabIndex = 2;
            this.btnSwitchCode.Text = "Alternative";
            this.btnSwitchCode.UseVisualStyleBackColor = true;
            this.btnSwitchCode.Visible = false;
            this.btnSwitchCode.Click += new System.EventHandler(this.btnSwitchCode_Click);
            // 
            // progressBar
            // 
            this.progressBar.Margin = new System.Windows.Forms.Padding(10, 6, 3, 3);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(150, 20);
            this.progressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.progressBar.TabIndex = 3;
            // 
            // frmCodeCompletion
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(700, 450);
            this.Controls.Add(this.codeControl);
            this.Controls.Add(this.panelTop);
            this.Name = "frmCodeCompletion";
            this.Text = "OpenAI Code";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmCodeCompletion_FormClosing);
            this.Load += new System.EventHandler(this.frmCodeCompletion_Load);
            this.panelTop.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private ScintillaNET.Scintilla codeControl;
        private System.Windows.Forms.FlowLayoutPanel panelTop;
        private System.Windows.Forms.Button btnReplaceCode;
        private System.Windows.Forms.Button btnCopyCode;
        private System.Windows.Forms.Button btnSwitchCode;
        private System.Windows.Forms.ProgressBar progressBar;
    }
}

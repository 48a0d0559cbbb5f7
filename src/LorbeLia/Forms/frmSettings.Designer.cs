namespace LorbeLia.Forms
{
    partial class frmSettings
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
            this.components = new System.ComponentModel.Container();
            this.groupBoxLicense = new System.Windows.Forms.GroupBox();
            this.btnSetDefault = new System.Windows.Forms.Button();
            this.lblCompanyName = new System.Windows.Forms.Label();
            this.buttonCheckLicense = new System.Windows.Forms.Button();
            this.btnProgrammInfo = new System.Windows.Forms.Button();
            this.textBoxLicense = new System.Windows.Forms.TextBox();
            this.groupBoxOpenAI = new System.Windows.Forms.GroupBox();
            this.cmbDefaultEngine = new System.Windows.Forms.ComboBox();
            this.lblDefaultEngine = new System.Windows.Forms.Label();
            this.lblOrganisation = new System.Windows.Forms.Label();
            this.lblApiKey = new System.Windows.Forms.Label();
            this.textBoxAPIOrganisation = new System.Windows.Forms.TextBox();
            this.textBoxAPIKey = new System.Windows.Forms.TextBox();
            this.groupBoxLanguage = new System.Windows.Forms.GroupBox();
            this.btnAddLanguage = new System.Windows.Forms.Button();
            this.lblLanguage = new System.Windows.Forms.Label();
            this.cmbLanguage = new System.Windows.Forms.ComboBox();
            this.groupBoxOtherSettings = new System.Windows.Forms.GroupBox();
            this.checkBoxModuleContext = new System.Windows.Forms.CheckBox();
            this.lblUseModuleContext = new System.Windows.Forms.Label();
            this.checkBoxShowRibbon = new System.Windows.Forms.CheckBox();
            this.lblShowRibbon = new System.Windows.Forms.Label();
            this.checkBoxLogging = new System.Windows.Forms.CheckBox();
            this.lblLogging = new System.Windows.Forms.Label();
            this.toolTipControl = new System.Windows.Forms.ToolTip(this.components);
            this.panelMain = new System.Windows.Forms.Panel();
            this.btnEditLanguage = new System.Windows.Forms.Button();
            this.groupBoxLicense.SuspendLayout();
            this.groupBoxOpenAI.SuspendLayout();
            this.groupBoxLanguage.SuspendLayout();
            this.groupBoxOtherSettings.SuspendLayout();
            this.panelMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBoxLicense
            // 
            this.groupBoxLicense.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBoxLicense.Controls.Add(this.btnSetDefault);
            this.groupBoxLicense.Controls.Add(this.lblCompanyName);
            this.groupBoxLicense.Controls.Add(this.buttonCheckLicense);
            this.groupBoxLicense.Controls.Add(this.btnProgrammInfo);
            this.groupBoxLicense.Controls.Add(this.textBoxLicense);
            this.groupBoxLicense.Location = new System.Drawing.Point(5, 11);
            this.groupBoxLicense.Margin = new System.Windows.Forms.Padding(5);
            this.groupBoxLicense.Name = "groupBoxLicense";
            this.groupBoxLicense.Padding = new System.Windows.Forms.Padding(5);
            this.groupBoxLicense.Size = new System.Drawing.Size(731, 128);
            this.groupBoxLicense.TabIndex = 2;
            this.groupBoxLicense.TabStop = false;
            this.groupBoxLicense.Text = "Lizenz";
            // 
            // btnSetDefault
            // 
            this.btnSetDefault.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSetDefault.Location = new System.Drawing.Point(648, 76);
            this.btnSetDefault.Margin = new System.Windows.Forms.Padding(5);
            this.btnSetDefault.Name = "btnSetDefault";
            this.btnSetDefault.Size = new System.Drawing.Size(40, 40);
            this.btnSetDefault.TabIndex = 4;
            this.btnSetDefault.UseVisualStyleBackColor = true;
            this.btnSetDefault.Click += new System.EventHandler(this.btnSetDefault_Click);
            // 
            // lblCompanyName
            // 
            this.lblCompanyName.AutoSize = true;
            this.lblCompanyName.Location = new System.Drawing.Point(28, 92);
            this.lblCompanyName.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.lblCompanyName.Name = "lblCompanyName";
            this.lblCompanyName.Size = new System.Drawing.Size(0, 16);
            this.lblCompanyName.TabIndex = 2;
            // 
            // buttonCheckLicense
            // 
            this.buttonCheckLicense.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCheckLicense.Location = new System.Drawing.Point(566, 33);
            this.buttonCheckLicense.Margin = new System.Windows.Forms.Padding(5);
            this.buttonCheckLicense.Name = "buttonCheckLicense";
            this.buttonCheckLicense.Size = new System.Drawing.Size(50, 30);
            this.buttonCheckLicense.TabIndex = 0;
            this.buttonCheckLicense.Text = "...";
            this.buttonCheckLicense.UseVisualStyleBackColor = true;
            this.buttonCheckLicense.Click += new System.EventHandler(this.buttonCheckLicense_Click);
            // 
            // btnProgrammInfo
            // 
            this.btnProgrammInfo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnProgrammInfo.Location = new System.Drawing.Point(648, 26);
            this.btnProgrammInfo.Margin = new System.Windows.Forms.Padding(5);
            this.btnProgrammInfo.Name = "btnProgrammInfo";
            this.btnProgrammInfo.Size = new System.Drawing.Size(40, 40);
            this.btnProgrammInfo.TabIndex = 3;
            this.btnProgrammInfo.UseVisualStyleBackColor = true;
            this.btnProgrammInfo.Click += new System.EventHandler(this.btnProgrammInfo_Click);
            // 
            // textBoxLicense
            // 
            this.textBoxLicense.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxLicense.Location = new System.Drawing.Point(33, 38);
            this.textBoxLicense.Margin = new System.Windows.Forms.Padding(5);
            this.textBoxLicense.Name = "textBoxLicense";
            this.textBoxLicense.ReadOnly = true;
            this.textBoxLicense.Size = new System.Drawing.Size(523, 22);
            this.textBoxLicense.TabIndex = 1;
            // 
            // groupBoxOpenAI
            // 
            this.groupBoxOpenAI.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBoxOpenAI.Controls.Add(this.cmbDefaultEngine);
            this.groupBoxOpenAI.Controls.Add(this.lblDefaultEngine);
            this.groupBoxOpenAI.Controls.Add(this.lblOrganisation);
            this.groupBoxOpenAI.Controls.Add(this.lblApiKey);
            this.groupBoxOpenAI.Controls.Add(this.textBoxAPIOrganisation);
            this.groupBoxOpenAI.Controls.Add(this.textBoxAPIKey);
            this.groupBoxOpenAI.Location = new System.Drawing.Point(5, 149);
            this.groupBoxOpenAI.Margin = new System.Windows.Forms.Padding(5);
            this.groupBoxOpenAI.Name = "groupBoxOpenAI";
            this.groupBoxOpenAI.Padding = new System.Windows.Forms.Padding(5);
            this.groupBoxOpenAI.Size = new System.Drawing.Size(731, 126);
            this.groupBoxOpenAI.TabIndex = 1;
            this.groupBoxOpenAI.TabStop = false;
            this.groupBoxOpenAI.Text = "OpenAI Client";
            // 
            // cmbDefaultEngine
            // 
            this.cmbDefaultEngine.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cmbDefaultEngine.FormattingEnabled = true;
            this.cmbDefaultEngine.Location = new System.Drawing.Point(348, 92);
            this.cmbDefaultEngine.Margin = new System.Windows.Forms.Padding(5);
            this.cmbDefaultEngine.Name = "cmbDefaultEngine";
            this.cmbDefaultEngine.Size = new System.Drawing.Size(365, 24);
            this.cmbDefaultEngine.TabIndex = 2;
            // 
            // lblDefaultEngine
            // 
            this.lblDefaultEngine.AutoSize = true;
            this.lblDefaultEngine.Location = new System.Drawing.Point(30, 95);
            this.lblDefaultEngine.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.lblDefaultEngine.Name = "lblDefaultEngine";
            this.lblDefaultEngine.Size = new System.Drawing.Size(144, 16);
            this.lblDefaultEngine.TabIndex = 4;
            this.lblDefaultEngine.Text = "Standard Code Engine";
            // 
            // lblOrganisation
            // 
            this.lblOrganisation.AutoSize = true;
            this.lblOrganisation.Location = new System.Drawing.Point(28, 63);
            this.lblOrganisation.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.lblOrganisation.Name = "lblOrganisation";
            this.lblOrganisation.Size = new System.Drawing.Size(84, 16);
            this.lblOrganisation.TabIndex = 0;
            this.lblOrganisation.Text = "Organisation";
            // 
            // lblApiKey
            // 
            this.lblApiKey.AutoSize = true;
            this.lblApiKey.Location = new System.Drawing.Point(28, 33);
            this.lblApiKey.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.lblApiKey.Name = "lblApiKey";
            this.lblApiKey.Size = new System.Drawing.Size(55, 16);
            this.lblApiKey.TabIndex = 1;
            this.lblApiKey.Text = "API Key";
            // 
            // textBoxAPIOrganisation
            // 
            this.textBoxAPIOrganisation.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxAPIOrganisation.Location = new System.Drawing.Point(348, 61);
            this.textBoxAPIOrganisation.Margin = new System.Windows.Forms.Padding(5);
            this.textBoxAPIOrganisation.Name = "textBoxAPIOrganisation";
            this.textBoxAPIOrganisation.Size = new System.Drawing.Size(365, 22);
            this.textBoxAPIOrganisation.TabIndex = 2;
            // 
            // textBoxAPIKey
            // 
            this.textBoxAPIKey.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxAPIKey.Location = new System.Drawing.Point(348, 28);
            this.textBoxAPIKey.Margin = new System.Windows.Forms.Padding(5);
            this.textBoxAPIKey.Name = "textBoxAPIKey";
            this.textBoxAPIKey.Size = new System.Drawing.Size(365, 22);
            this.textBoxAPIKey.TabIndex = 3;
            // 
            // groupBoxLanguage
            // 
            this.groupBoxLanguage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBoxLanguage.Controls.Add(this.btnEditLanguage);
            this.groupBoxLanguage.Controls.Add(this.btnAddLanguage);
            this.groupBoxLanguage.Controls.Add(this.lblLanguage);
            this.groupBoxLanguage.Controls.Add(this.cmbLanguage);
            this.groupBoxLanguage.Location = new System.Drawing.Point(5, 285);
            this.groupBoxLanguage.Margin = new System.Windows.Forms.Padding(5);
            this.groupBoxLanguage.Name = "groupBoxLanguage";
            this.groupBoxLanguage.Padding = new System.Windows.Forms.Padding(5);
            this.groupBoxLanguage.Size = new System.Drawing.Size(731, 71);
            this.groupBoxLanguage.TabIndex = 0;
            this.groupBoxLanguage.TabStop = false;
            this.groupBoxLanguage.Text = "Sprache";
            // 
            // btnAddLanguage
            // 
            this.btnAddLanguage.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnAddLanguage.Location = new System.Drawing.Point(318, 34);
            this.btnAddLanguage.Margin = new System.Windows.Forms.Padding(5);
            this.btnAddLanguage.Name = "btnAddLanguage";
            this.btnAddLanguage.Size = new System.Drawing.Size(20, 20);
            this.btnAddLanguage.TabIndex = 26;
            this.btnAddLanguage.UseVisualStyleBackColor = true;
            this.btnAddLanguage.Click += new System.EventHandler(this.btnAddLanguage_Click);
            // 
            // lblLanguage
            // 
            this.lblLanguage.AutoSize = true;
            this.lblLanguage.Location = new System.Drawing.Point(28, 34);
            this.lblLanguage.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.lblLanguage.Name = "lblLanguage";
            this.lblLanguage.Size = new System.Drawing.Size(59, 16);
            this.lblLanguage.TabIndex = 1;
            this.lblLanguage.Text = "Sprache";
            // 
            // cmbLanguage
            // 
            this.cmbLanguage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cmbLanguage.FormattingEnabled = true;
            this.cmbLanguage.Location = new System.Drawing.Point(348, 32);
            this.cmbLanguage.Margin = new System.Windows.Forms.Padding(5);
            this.cmbLanguage.Name = "cmbLanguage";
            this.cmbLanguage.Size = new System.Drawing.Size(365, 24);
            this.cmbLanguage.TabIndex = 0;
            // 
            // groupBoxOtherSettings
            // 
            this.groupBoxOtherSettings.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBoxOtherSettings.Controls.Add(this.checkBoxModuleContext);
            this.groupBoxOtherSettings.Controls.Add(this.lblUseModuleContext);
            this.groupBoxOtherSettings.Controls.Add(this.checkBoxShowRibbon);
            this.groupBoxOtherSettings.Controls.Add(this.lblShowRibbon);
            this.groupBoxOtherSettings.Controls.Add(this.checkBoxLogging);
            this.groupBoxOtherSettings.Controls.Add(this.lblLogging);
            this.groupBoxOtherSettings.Location = new System.Drawing.Point(5, 366);
            this.groupBoxOtherSettings.Margin = new System.Windows.Forms.Padding(5);
            this.groupBoxOtherSettings.Name = "groupBoxOtherSettings";
            this.groupBoxOtherSettings.Padding = new System.Windows.Forms.Padding(5);
            this.groupBoxOtherSettings.Size = new System.Drawing.Size(731, 88);
            this.groupBoxOtherSettings.TabIndex = 2;
            this.groupBoxOtherSettings.TabStop = false;
            this.groupBoxOtherSettings.Text = "Andere Einstellungen";
            // 
            // checkBoxModuleContext
            // 
            this.checkBoxModuleContext.AutoSize = true;
            this.checkBoxModuleContext.Location = new System.Drawing.Point(693, 33);
            this.checkBoxModuleContext.Margin = new System.Windows.Forms.Padding(5);
            this.checkBoxModuleContext.Name = "checkBoxModuleContext";
            this.checkBoxModuleContext.Size = new System.Drawing.Size(15, 14);
            this.checkBoxModuleContext.TabIndex = 7;
            this.checkBoxModuleContext.UseVisualStyleBackColor = true;
            // 
            // lblUseModuleContext
            // 
            this.lblUseModuleContext.AutoSize = true;
            this.lblUseModuleContext.Location = new System.Drawing.Point(373, 31);
            this.lblUseModuleContext.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.lblUseModuleContext.Name = "lblUseModuleContext";
            this.lblUseModuleContext.Size = new System.Drawing.Size(51, 16);
            this.lblUseModuleContext.TabIndex = 6;
            this.lblUseModuleContext.Text = "Kontext";
            // 
            // checkBoxShowRibbon
            // 
            this.checkBoxShowRibbon.AutoSize = true;
            this.checkBoxShowRibbon.Location = new System.Drawing.Point(348, 61);
            this.checkBoxShowRibbon.Margin = new System.Windows.Forms.Padding(5);
            this.checkBoxShowRibbon.Name = "checkBoxShowRibbon";
            this.checkBoxShowRibbon.Size = new System.Drawing.Size(15, 14);
            this.checkBoxShowRibbon.TabIndex = 5;
            this.checkBoxShowRibbon.UseVisualStyleBackColor = true;
            // 
            // lblShowRibbon
            // 
            this.lblShowRibbon.AutoSize = true;
            this.lblShowRibbon.Location = new System.Drawing.Point(28, 59);
            this.lblShowRibbon.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.lblShowRibbon.Name = "lblShowRibbon";
            this.lblShowRibbon.Size = new System.Drawing.Size(110, 16);
            this.lblShowRibbon.TabIndex = 4;
            this.lblShowRibbon.Text = "Ribbon anzeigen";
            // 
            // checkBoxLogging
            // 
            this.checkBoxLogging.AutoSize = true;
            this.checkBoxLogging.Location = new System.Drawing.Point(348, 33);
            this.checkBoxLogging.Margin = new System.Windows.Forms.Padding(5);
            this.checkBoxLogging.Name = "checkBoxLogging";
            this.checkBoxLogging.Size = new System.Drawing.Size(15, 14);
            this.checkBoxLogging.TabIndex = 2;
            this.checkBoxLogging.UseVisualStyleBackColor = true;
            // 
            // lblLogging
            // 
            this.lblLogging.AutoSize = true;
            this.lblLogging.Location = new System.Drawing.Point(28, 33);
            this.lblLogging.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.lblLogging.Name = "lblLogging";
            this.lblLogging.Size = new System.Drawing.Size(57, 16);
            this.lblLogging.TabIndex = 1;
            this.lblLogging.Text = "Logging";
            // 
            // toolTipControl
            // 
            this.toolTipControl.ForeColor = System.Drawing.SystemColors.HotTrack;
            this.toolTipControl.ToolTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            this.toolTipControl.ToolTipTitle = "Settings";
            // 
            // panelMain
            // 
            this.panelMain.Controls.Add(this.groupBoxLicense);
            this.panelMain.Controls.Add(this.groupBoxOpenAI);
            this.panelMain.Controls.Add(this.groupBoxOtherSettings);
            this.panelMain.Controls.Add(this.groupBoxLanguage);
            this.panelMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelMain.Location = new System.Drawing.Point(0, 0);
            this.panelMain.Name = "panelMain";
            this.panelMain.Size = new System.Drawing.Size(741, 463);
            this.panelMain.TabIndex = 7;
            // 
            // btnEditLanguage
            // 
            this.btnEditLanguage.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnEditLanguage.Location = new System.Drawing.Point(288, 34);
            this.btnEditLanguage.Margin = new System.Windows.Forms.Padding(5);
            this.btnEditLanguage.Name = "btnEditLanguage";
            this.btnEditLanguage.Size = new System.Drawing.Size(20, 20);
            this.btnEditLanguage.TabIndex = 28;
            this.btnEditLanguage.UseVisualStyleBackColor = true;
            this.btnEditLanguage.Click += new System.EventHandler(this.btnEditLanguage_Click);
            // 
            // frmSettings
            // 
            this.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Appearance.Options.UseFont = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(741, 463);
            this.Controls.Add(this.panelMain);
            this.KeyPreview = true;
            this.Margin = new System.Windows.Forms.Padding(5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmSettings";
            this.Text = "Einstellungen";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmSettings_FormClosing);
            this.Load += new System.EventHandler(this.frmSettings_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmSettings_KeyDown);
            this.groupBoxLicense.ResumeLayout(false);
            this.groupBoxLicense.PerformLayout();
            this.groupBoxOpenAI.ResumeLayout(false);
            this.groupBoxOpenAI.PerformLayout();
            this.groupBoxLanguage.ResumeLayout(false);
            this.groupBoxLanguage.PerformLayout();
            this.groupBoxOtherSettings.ResumeLayout(false);
            this.groupBoxOtherSettings.PerformLayout();
            this.panelMain.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.GroupBox groupBoxLicense;
        private System.Windows.Forms.Button buttonCheckLicense;
        private System.Windows.Forms.TextBox textBoxLicense;
        private System.Windows.Forms.GroupBox groupBoxOpenAI;
        private System.Windows.Forms.Label lblOrganisation;
        private System.Windows.Forms.Label lblApiKey;
        private System.Windows.Forms.TextBox textBoxAPIOrganisation;
        private System.Windows.Forms.TextBox textBoxAPIKey;
        private System.Windows.Forms.GroupBox groupBoxLanguage;
        private System.Windows.Forms.Label lblLanguage;
        private System.Windows.Forms.ComboBox cmbLanguage;
        private System.Windows.Forms.GroupBox groupBoxOtherSettings;
        private System.Windows.Forms.CheckBox checkBoxLogging;
        private System.Windows.Forms.Label lblLogging;
        private System.Windows.Forms.Label lblCompanyName;
        private System.Windows.Forms.ToolTip toolTipControl;
        private System.Windows.Forms.Button btnProgrammInfo;
        private System.Windows.Forms.CheckBox checkBoxShowRibbon;
        private System.Windows.Forms.Label lblShowRibbon;
        private System.Windows.Forms.Panel panelMain;
        private System.Windows.Forms.ComboBox cmbDefaultEngine;
        private System.Windows.Forms.Label lblDefaultEngine;
        private System.Windows.Forms.Button btnSetDefault;
        private System.Windows.Forms.CheckBox checkBoxModuleContext;
        private System.Windows.Forms.Label lblUseModuleContext;
        private System.Windows.Forms.Button btnAddLanguage;
        private System.Windows.Forms.Button btnEditLanguage;
    }
}

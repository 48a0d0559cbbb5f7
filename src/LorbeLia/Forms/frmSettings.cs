/*
 * Edits the add-in's settings through a dialog bound to one shared Setting object, which is passed
 * in and used by every handler. On load the license display, language and engine combos and
 * tooltips are filled first, and only then are the saved values copied into the controls. On
 * closing, StoreSettings copies the control values back and saves them, then the hotkey list is
 * rebuilt. The license button replaces the license file in the add-in folder and reloads it. The
 * language buttons copy or create numbered custom language files and open them in a separate
 * editor form. The default button saves the settings and copies the active ini over the shared
 * default ini.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.IO;
using ZallaFen;

namespace LorbeLia.Forms
{
    public partial class frmSettings : DevExpress.XtraEditors.XtraForm
    {
        /// <summary>
        /// Shared settings object given by the caller; every read and write of the dialog goes
        /// through it, and any error is shown through its ShowError.
        /// </summary>
        private Setting _clsSettings;

        public frmSettings(Setting settings)
        {
            InitializeComponent();
            this._clsSettings = settings;
        }   

        /// <summary>
        /// StoreSettings runs first and catches its own errors, so the hotkey step still runs after
        /// a failed save. The close is never cancelled. Hotkeys are only unregistered and
        /// registered again while the VBE is active; otherwise only the list is rebuilt.
        /// </summary>
        private void frmSettings_FormClosing(object sender, FormClosingEventArgs e)
        {
            this.StoreSettings();

            try
            {
                this._clsSettings.RefillHotKeyList();

                if (this._clsSettings.IsVBEActive == true)
                {
                    AddInHelpers.UnRegisterAllHotkeys(this._clsSettings, true);
                    AddInHelpers.RegisterAllHotkeys(this._clsSettings);
                }
            }
            catch (System.Exception ex)
            {
                this._clsSettings.ShowError(ex);
            }
        }

        private void buttonCheckLicense_Click(object sender, EventArgs e)
        {
            try
            {
                // An empty path, as from a cancelled dialog, leaves the current license untouched.
                string strPath = Routines.FileOpenDialog("Licensefile (*.liz)|*.liz");

                if (!string.IsNullOrEmpty(strPath))
                {
                    // File.Copy does not overwrite, so any existing license file is deleted before
                    // the new one is copied into its place.
                    if (File.Exists(this._clsSettings.AddInLicensePath))
                    {
                        File.Delete(this._clsSettings.AddInLicensePath);
                    }

                    File.Copy(strPath, this._clsSettings.AddInLicensePath);

                    // The license is reloaded from the copied file before SetLicenseValues, so the
                    // display shows the new key and company.
                    this._clsSettings.LoadLicense(true);

                    this.SetLicenseValues();
                }
            }
            catch (System.Exception ex)
            {
                this._clsSettings.ShowError(ex);
            }
        }

    

        /// <summary>
        /// The language combo is filled before its text is set from the saved language file, and
        /// TranslateForm sets the button tooltips.
        /// </summary>
        private void frmSettings_Load(object sender, EventArgs e)
        {
            this.SetLicenseValues();
            this.FillComboLanguages();
            // Engines are filled before the saved engine is set as the combo's text; one that is
            // not in this list is shown as it is, and StoreSettings writes it back on close.
            this.FillComboEngines();
            this.TranslateForm();

            // An empty LanguageFile means the built-in language, so the combo keeps no text here;
            // StoreSettings treats empty text the same as Deutsch.
            if (!string.IsNullOrEmpty(this._clsSettings.LanguageFile))
            {
                string strFileName = Routines.FileName(this._clsSettings.LanguageFile, false);
                this.cmbLanguage.Text = strFileName;
            }

            this.textBoxAPIKey.Text = this._clsSettings.OpenAIApiKey;
            this.textBoxAPIOrganisation.Text = this._clsSettings.OpenAIOrganisation;
            this.checkBoxLogging.Checked = this._clsSettings.EnableLogging;
          
            this.checkBoxShowRibbon.Checked = this._clsSettings.ShowUserRibbon;
            this.checkBoxModuleContext.Checked = this._clsSettings.OpenAI_UseCodeContext;
            this.cmbDefaultEngine.Text = this._clsSettings.OpenAIDefaultCodeEngine;
           
            // Button images are taken from the shared 32 and 16 pixel image lists by index.
            this.btnProgrammInfo.Image = SDImages.ImageLoader.GetImageFromList(this._clsSettings.ImageList32, 31);
            this.btnSetDefault.Image = SDImages.ImageLoader.GetImageFromList(this._clsSettings.ImageList32, 59);
            this.btnAddLanguage.Image = SDImages.ImageLoader.GetImageFromList(this._clsSettings.ImageList16, 18);
            this.btnEditLanguage.Image = SDImages.ImageLoader.GetImageFromList(this._clsSettings.ImageList16, 22);
        }

        /// <summary>
        /// Copies the control values into the settings object and saves them. The language choice
        /// is turned back into a file path, the reverse of the name shown at load.
        /// </summary>
        private void StoreSettings()
        {
            try
            {
               this._clsSettings.OpenAIApiKey = this.textBoxAPIKey.Text;
                this._clsSettings.OpenAIOrganisation = this.textBoxAPIOrganisation.Text;
                this._clsSettings.OpenAIDefaultCodeEngine = ZallaFen.DataHandler.CString(this.cmbDefaultEngine.Text);
               
                this._clsSettings.EnableLogging = this.checkBoxLogging.Checked;
                
                this._clsSettings.ShowUserRibbon = this.checkBoxShowRibbon.Checked;
                this._clsSettings.OpenAI_UseCodeContext = this.checkBoxModuleContext.Checked;

                string strTmp = this.cmbLanguage.Text;

                // Deutsch is the built-in language and has no file, so it is stored as an empty
                // LanguageFile, as is an empty combo.
                if (string.IsNullOrEmpty(strTmp) || strTmp  == "Deutsch")
                {
                    this._clsSettings.LanguageFile = "";
                }
                else
                {
                    // Any other name becomes a path in the add-in folder, e.g. the text English
                    // gives AddInPath joined with English.lng, which is why the combo must hold
                    // the bare name without extension.
                    string strPath = Routines.AddSlashToPath(this._clsSettings.AddInPath, true) + this.cmbLanguage.Text + ".lng";
                    this._clsSettings.LanguageFile = strPath ;
                }

                this._clsSettings.SaveAllSettings();
            }
            catch (System.Exception ex)
            {
                this._clsSettings.ShowError(ex);
            }
        }
      
        /// <summary>
        /// Creates a new custom language as a pair of .lng and .xml files in the add-in folder. For
        /// a selected custom language both of its files must exist and are copied. For Deutsch or
        /// an empty combo the pair is built from the embedded template resources instead.
        /// </summary>
        private void AddLanguageFile()
        {
            try
            {
                string strNewFile = "";
                string strNewXmlFile = "";
                string strTemplateFile = "";
                string strTmp = this.cmbLanguage.Text;
                int iCustomNumber = 0;

                if (!string.IsNullOrEmpty(strTmp) && strTmp != "Deutsch")
                {
                    string strOrigFile = Routines.AddSlashToPath(this._clsSettings.AddInPath, true) + strTmp + ".lng";
                    string strOrigXmlFile = Routines.AddSlashToPath(this._clsSettings.AddInPath, true) + strTmp + ".xml";

                    if (File.Exists(strOrigFile) && File.Exists(strOrigXmlFile))
                    {
                        // Only numbers 1 to 99 are tried, and only the .lng name is checked; the
                        // first free one is taken, e.g. with Custom_English_1.lng present the copy
                        // becomes Custom_English_2.lng. If all 99 are taken iCustomNumber stays 0
                        // and nothing is created.
                        for (int i = 1; i < 100; i++)
                        {
                            strTemplateFile = Routines.AddSlashToPath(this._clsSettings.AddInPath, true) + "Custom_" + strTmp + "_" + i.ToString() + ".lng";
                            if (File.Exists(strTemplateFile) == false)
                            {
                                iCustomNumber = i;
                                break;
                            }
                        }

                        if (iCustomNumber != 0)
                        {
                            strNewFile = strTemplateFile;
                            // Swaps the three letter extension, e.g. Custom_English_2.lng becomes
                            // Custom_English_2.xml, so the pair shares one base name.
                            strNewXmlFile = strTemplateFile.Substring(0, strTemplateFile.Length - 3) + "xml";

                            File.Copy(strOrigFile, strNewFile);
                            File.Copy(strOrigXmlFile, strNewXmlFile);
                        }
                    }
                }
                else
                {
                    for (int i = 1; i < 100; i++)
                    {
                        strTemplateFile = Routines.AddSlashToPath(this._clsSettings.AddInPath, true) + "Custom_Deutsch_" + i.ToString() + ".lng";
                        if (File.Exists(strTemplateFile) == false)
                        {
                            iCustomNumber = i;
                            break;
                        }
                    }

                    if (iCustomNumber != 0)
                    {
                        strNewFile = strTemplateFile;
                        strNewXmlFile = strTemplateFile.Substring(0, strTemplateFile.Length - 3) + "xml";

                        string strXml = LorbeLia.ReadTextFileFromRessource("RibbonUI.xml");
                        string strHeader = LorbeLia.ReadTextFileFromRessource("Deutsch_Template.lng");

                        // Both template files are written with code page 1252.
                        File.WriteAllText(strNewFile, strHeader, Encoding.GetEncoding(1252));
                        File.WriteAllText(strNewXmlFile, strXml, Encoding.GetEncoding(1252));

                       
                    }
                }

                // strNewFile stays empty when no file was created, so the combo refresh and the
                // editor are skipped without a message.
                if (!string.IsNullOrEmpty(strNewFile))
                {
                    this.FillComboLanguages();
                    // The combo is refilled first so the new language appears in it, then the
                    // editor form opens with the new file's name.
                    AddInHelpers.ShowForm("frmLanguageFile", this._clsSettings, ZallaFen.Routines.FileName(strNewFile, false));
                }


            }
            catch (System.Exception ex)
            {
                this._clsSettings.ShowError(ex);
            }
        }

        /// <summary>
        /// Only a language with its own file can be edited; Deutsch and empty text do nothing.
        /// </summary>
        private void EditLanguageFile()
        {
            try
            {
                string strTmp = this.cmbLanguage.Text;
                if (!string.IsNullOrEmpty(strTmp) && strTmp != "Deutsch")
                {
                    AddInHelpers.ShowForm("frmLanguageFile", this._clsSettings, strTmp);
                }
            }
            catch (System.Exception ex)
            {
                this._clsSettings.ShowError(ex);
            }
        }
        
        /// <summary>
        /// Saves the current control values, writes the ini and reads it back from the same path,
        /// then copies it as the shared default ini in AddInPath. Nothing happens when there is no
        /// ini handler or its path is empty.
        /// </summary>
        private void SetSettingsToDefault()
        {
            try
            {   
                if (this._clsSettings.IniFileHandler != null)
                {
                    if (!string.IsNullOrEmpty(this._clsSettings.IniFileHandler.FilePath))
                    {
                        string strPath = this._clsSettings.IniFileHandler.FilePath;

                        // StoreSettings catches its own errors, so the ini is written and copied
                        // even if saving the values failed.
                        this.StoreSettings();

                        this._clsSettings.IniFileHandler.Write(ZallaFen.IniFileHandler.enuExHandling.exWriteRead);
                        this._clsSettings.IniFileHandler.Read(strPath, ZallaFen.IniFileHandler.enuExHandling.exWriteRead);

                        string strTargetINI = Routines.AddSlashToPath(this._clsSettings.AddInPath,true) + LorbeLia._iniFile + ".ini";

                        // Copying the ini onto itself would fail, so the copy to the shared default
                        // ini in AddInPath only happens when the active ini is a different file; any
                        // old default is deleted first because File.Copy does not overwrite.
                        if (!string.Equals(strPath, strTargetINI, StringComparison.OrdinalIgnoreCase))
                        {
                            if (File.Exists(strTargetINI))
                            {
                                File.Delete(strTargetINI);
                            }

                            File.Copy(strPath, strTargetINI);

                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                this._clsSettings.ShowError(ex);
            }
        }

        /// <summary>
        /// The box and label are cleared first, so an unlicensed state after a reload never keeps
        /// the old key or company shown.
        /// </summary>
        private void SetLicenseValues()
        {
            this.textBoxLicense.BackColor = SystemColors.Control;
            this.textBoxLicense.Text = "";
            this.lblCompanyName.Text = "";

            // Only a licensed state shows the key on a light green background with the company
            // name.
            if (this._clsSettings.IsLicensed)
            {
              
              this.textBoxLicense.Text = this._clsSettings.LicenseKey;
              this.textBoxLicense.BackColor = System.Drawing.Color.LightGreen;
              this.lblCompanyName.Text = this._clsSettings.LicenseCompanyName;
            }
        }

        /// <summary>
        /// Fixed list of engine names; clearing first keeps repeated calls from adding duplicates.
        /// The combo is editable text, so a name outside this list can still be typed and stored.
        /// </summary>
        private void FillComboEngines()
        {
            try
            {
                this.cmbDefaultEngine.Items.Clear();

                this.cmbDefaultEngine.Items.Add("gpt-3.5-turbo");
                this.cmbDefaultEngine.Items.Add("gpt-3.5-turbo-16k");
                this.cmbDefaultEngine.Items.Add("gpt-4");
                this.cmbDefaultEngine.Items.Add("gpt-4-32k");
                this.cmbDefaultEngine.Items.Add("gpt-4-turbo");
                this.cmbDefaultEngine.Items.Add("gpt-4o");
                this.cmbDefaultEngine.Items.Add("gpt-4o-mini");
                this.cmbDefaultEngine.Items.Add("o1-mini");
                this.cmbDefaultEngine.Items.Add("o1-preview");
                this.cmbDefaultEngine.Items.Add("o3-mini");
            }
            catch (Exception ex)
            {
                this._clsSettings.ShowError(ex);    
            }
        }   

        /// <summary>
        /// Deutsch is always the first entry, as it needs no file. A .lng file in the add-in folder
        /// is only listed when an .xml file of the same name exists beside it, the pair that
        /// AddLanguageFile creates.
        /// </summary>
        private void FillComboLanguages()
        {
            try
            {
                this.cmbLanguage.Items.Clear();
                this.cmbLanguage.Items.Add("Deutsch");

                DirectoryInfo directory = new DirectoryInfo(this._clsSettings.AddInPath);
                FileInfo[] files = directory.GetFiles("*.lng");

                for (int i = 0; i < files.Length ; i++)
                {
                    string strFileName = Routines.FileName(files[i].FullName, false);

                    if (File.Exists(files[i].FullName.Replace(".lng",".xml") ))
                    {
                        this.cmbLanguage.Items.Add(strFileName);
                    }
                
                }
            }
            catch (System.Exception ex)
            {
                this._clsSettings.ShowError(ex);
            }
        }

        /// <summary>
        /// Default texts are German and stay so while LanguageFile is empty; only with a language
        /// file set are the caption, group boxes, labels and two tooltips looked up, each with the
        /// current text as the fallback.
        /// </summary>
        private void TranslateForm()
        {
            try
            {
                string strButtonToolTipLicense = "Lizenz installieren";
                string strButtonToolTipDefault = "als Standard setzen";

                if (!string.IsNullOrEmpty(this._clsSettings.LanguageFile))
                {
                  
                    string strFormName = this.Name;

                    // The caption key is the form name followed by _Text, with the current caption
                    // as the fallback.
                    this.Text = this._clsSettings.Translate(strFormName + "_Text", this.Text);
                   
                   _clsSettings.Translate(this.groupBoxLicense, strFormName);
                    _clsSettings.Translate(this.lblApiKey, strFormName);
                   _clsSettings.Translate(this.lblLanguage, strFormName);
                    _clsSettings.Translate(this.lblOrganisation, strFormName);
                    _clsSettings.Translate(this.groupBoxLanguage, strFormName);
                    _clsSettings.Translate(this.groupBoxOtherSettings, strFormName);
                    _clsSettings.Translate(this.lblUseModuleContext, strFormName);
                    _clsSettings.Translate(this.lblLogging, strFormName);
                    _clsSettings.Translate(this.lblShowRibbon, strFormName);
                    _clsSettings.Translate(this.lblDefaultEngine, strFormName);

                   strButtonToolTipLicense = _clsSettings.Translate(strFormName + "_buttonCheckLicense_Tooltip", strButtonToolTipLicense);
                   strButtonToolTipDefault = _clsSettings.Translate(strFormName + "_buttonSetDefault_Tooltip", strButtonToolTipDefault);
                }

                this.toolTipControl.SetToolTip(this.buttonCheckLicense, strButtonToolTipLicense);
                this.toolTipControl.SetToolTip(this.btnSetDefault, strButtonToolTipDefault);
                // The Program Info tooltip is set in every case and is never translated.
                this.toolTipControl.SetToolTip(this.btnProgrammInfo, "Program Info");
            }
            catch (System.Exception ex)
            {
                this._clsSettings.ShowError(ex);
            }
        }

        private void btnProgrammInfo_Click(object sender, EventArgs e)
        {
            try
            {
                AddInHelpers.ShowForm("frmProgramInfo", this._clsSettings, null);
            }
            catch (System.Exception ex)
            {
                this._clsSettings.ShowError(ex);
            }
        }

        private void frmSettings_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void btnSetDefault_Click(object sender, EventArgs e)
        {
            this.SetSettingsToDefault();

          
        }

        private void btnAddLanguage_Click(object sender, EventArgs e)
        {
            this.AddLanguageFile();
        }

        private void btnEditLanguage_Click(object sender, EventArgs e)
        {
            this.EditLanguageFile();
        }
    }
}

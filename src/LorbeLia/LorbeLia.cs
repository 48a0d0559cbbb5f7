using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Extensibility;
using NetOffice.OfficeApi;

namespace LorbeLia
{
    /// <summary>
    /// The COM add-in class Outlook creates. It builds the Setting, sets up the VBA editor GUI and
    /// its services, and supplies the ribbon of the mail editor.
    /// </summary>
    [ComVisible(true)]
    [Guid("71210380-1ec9-4b0e-841d-d926e958e2fb")]
    [ProgId(LorbeLia._progId)]
    public class LorbeLia : IDTExtensibility2, IRibbonExtensibility
    {
        public const string _addinName = "SDOpenAI";
        public const string _progId = "SDOpenAIAddIn.Connect";
        public const string _progIdControlHost = "SDOpenAIAddIn.UserControlHost";
        public const string _addinRegistryKey = @"Software\Microsoft\Office\Outlook\Addins\";
        public const string _iniFile = "SDOpenAI";
        public const string _winIniFile = "SDOpenAIWin";
        public const string _logFile = "SDOpenAILog";
        public const string _DisclaimerFileName = "Disclaimer.txt";
        public const string _openAIVBAFileName1 = "SDOpenAIRequest.bas";
        public const string _openAIVBAFileName2 = "clsOpenAIClient.cls";
        public const string _openAIVBAFileName3 = "clsOpenAIMessage.cls";

        private Setting _settings;

        public Setting Settings
        {
            get { return _settings; }
        }

        /// <summary>
        /// Returns the text of the embedded resource whose name ends with the given file name, or
        /// "" when there is none.
        /// </summary>
        public static string ReadTextFileFromRessource(string sFileName)
        {
            Assembly addInAssembly = Assembly.GetExecutingAssembly();

            foreach (string sResourceName in addInAssembly.GetManifestResourceNames())
            {
                if (sResourceName.EndsWith("." + sFileName, StringComparison.OrdinalIgnoreCase))
                {
                    using (StreamReader reader = new StreamReader(addInAssembly.GetManifestResourceStream(sResourceName), Encoding.UTF8))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }

            return "";
        }

        #region IDTExtensibility2

        public void OnConnection(object Application, ext_ConnectMode ConnectMode, object AddInInst, ref Array custom)
        {
            try
            {
                _settings = new Setting();
                _settings.OutlookApplication = new NetOffice.OutlookApi.Application(null, Application);
                _settings.AddInInst = AddInInst as NetOffice.VBIDEApi.AddIn;
                _settings.InitSettings();
                _settings.LoadLicense();
            }
            catch (Exception ex)
            {
                AddInHelpers.StoreLastError(ex, _addinRegistryKey, _progId, "OnConnection");
            }
        }

        public void OnStartupComplete(ref Array custom)
        {
            try
            {
                if (_settings.HasVBProject() == true)
                {
                    _settings.SetupGui();
                    _settings.StartVBEServices();
                }

                // The log database is named only in the ini; with none set the open fails at once
                // and WriteAzureLogInfos logs it.
                AzureDB.ConnectionString = ZallaFen.DataHandler.CString(_settings.IniFileHandler.GetValue("LogDatabaseConnectionString", ""));
                _settings.WriteAzureLogInfos();
            }
            catch (Exception ex)
            {
                AddInHelpers.StoreLastError(ex, _addinRegistryKey, _progId, "OnStartupComplete");
            }
        }

        public void OnAddInsUpdate(ref Array custom)
        {
        }

        public void OnBeginShutdown(ref Array custom)
        {
            Shutdown();
        }

        public void OnDisconnection(ext_DisconnectMode RemoveMode, ref Array custom)
        {
            Shutdown();
        }

        /// <summary>
        /// Runs on both OnBeginShutdown and OnDisconnection; every step may run twice.
        /// </summary>
        private void Shutdown()
        {
            try
            {
                if (_settings != null)
                {
                    _settings.StopVBEServices();
                    AddInHelpers.UnRegisterAllHotkeys(_settings, false);
                    _settings.SaveAllSettings();
                }
            }
            catch (Exception ex)
            {
                AddInHelpers.StoreLastError(ex, _addinRegistryKey, _progId, "Shutdown");
            }
        }

        #endregion IDTExtensibility2

        #region Ribbon

        public string GetCustomUI(string RibbonID)
        {
            try
            {
                if (_settings == null || _settings.ShowUserRibbon == false)
                {
                    return "";
                }

                // A language brings its own ribbon texts: the .xml beside its .lng file, written as
                // code page 1252 by the settings form.
                if (string.IsNullOrEmpty(_settings.LanguageFile) == false)
                {
                    string sXmlFile = Path.ChangeExtension(_settings.LanguageFile, ".xml");
                    if (File.Exists(sXmlFile) == true)
                    {
                        return File.ReadAllText(sXmlFile, Encoding.GetEncoding(1252));
                    }
                }

                return ReadTextFileFromRessource("RibbonUI.xml");
            }
            catch (Exception ex)
            {
                AddInHelpers.StoreLastError(ex, _settings, "GetCustomUI");
                return "";
            }
        }

        /// <summary>
        /// A text action button: its tag is the key of the prompt.
        /// </summary>
        public void OnTextAction(IRibbonControl control)
        {
            AddInHelpers.DoOpenAITextAction(control.Tag, _settings);
        }

        public void OnCustomPrompt(IRibbonControl control)
        {
            try
            {
                string sPrompt = _settings.Translate("Ribbon_CustomPrompt_Prompt", "Was soll mit dem markierten Text geschehen?");
                string sCaption = _settings.Translate("Ribbon_CustomPrompt_Caption", "Eigene Anweisung");
                string sValue = AddInHelpers.GetValueFromInputBox(sPrompt, _settings, sCaption);

                if (string.IsNullOrEmpty(sValue) == false)
                {
                    // With a custom prompt the method key is not used for the prompt.
                    AddInHelpers.DoOpenAITextAction("TextImprove", _settings, sValue);
                }
            }
            catch (Exception ex)
            {
                _settings.ShowError(ex);
            }
        }

        public void OnSettings(IRibbonControl control)
        {
            AddInHelpers.ShowForm("frmSettings", _settings);
        }

        #endregion Ribbon
    }
}

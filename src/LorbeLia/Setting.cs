/*
 * Holds the add-in's settings and shared state for an Outlook-hosted VBA editor extension that
 * sends VBA code to the OpenAI API. It also routes toolbar clicks, hotkeys and editor events to
 * the matching forms and background requests. InitSettings has to run first: it fixes the add-in
 * folder and opens the per-user settings file, window-position file and log file, which the
 * ini-backed properties, LogEvent, the form-position methods and LoadLicense all read through.
 * LoadLicense decides IsLicensed, and OpenAIClient only builds its cached API client once that
 * flag is true and a key is set. Synchronous completions pass their answer back through the
 * msResponse field. Background completions wait in a locked list until their finished event
 * matches them by thread id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.IO;
using System.Windows.Forms;
using System.Reflection;
using System.Threading.Tasks;
using NetOffice;
using NetOffice.OfficeApi;
using NetOffice.OutlookApi;
using NetOffice.WordApi.Enums;
using NetOffice.VBIDEApi;
using NetOffice.OfficeApi.Enums;
using _VBIDE=NetOffice.VBIDEApi;
using _Word=NetOffice.WordApi;
using _Outlook = NetOffice.OutlookApi;
using System.ComponentModel;
using System.Reflection.Emit;
using System.Diagnostics;

namespace LorbeLia
{
    public partial class Setting
    {
        /// <summary>
        /// Folder that every settings, log and license file path in this class is built from.
        /// InitSettings fills it from the assembly location when it is still empty.
        /// </summary>
        private string _AddInPath="";
        private string _AddInRegistryPath = "";
        private string _AddInProgId = "";
        private string _LicenseKey = "";

        /// <summary>
        /// Set only by LoadLicense (valid license file or a running trial) or through IsLicensed.
        /// It gates building the OpenAI client and importing the VBA classes.
        /// </summary>
        private bool _isLicensed = false;
        /// <summary>
        /// Last active state reported by the editor window event. The handler compares against it
        /// so that hotkeys are registered or unregistered only when the state actually changes.
        /// </summary>
        private bool _isVBEActive = false;

        private string _skinName = "Black";

        private string _AddInName = "";
        private string _LicenseCompanyName = "";

        private ImageList _imageList16;
        private ImageList _imageList32;

        /// <summary>
        /// Created in the constructor, so ExHandler and ShowError can be used before InitSettings
        /// has run.
        /// </summary>
        private ZallaFen.ExHandler _exHandler;

        /// <summary>
        /// Opened only by InitSettings. While it is null, LogEvent writes nothing and the
        /// StoreLastError calls receive no writer.
        /// </summary>
        private StreamWriter _logFileHandler;
        /// <summary>
        /// Created on demand by LizFileHandler. LoadLicense sets it back to null after reading, so
        /// the next access starts with a fresh instance.
        /// </summary>
        private LizenzDatei _lizFileHandler;
        /// <summary>
        /// Main settings store behind every ini-backed property; InitSettings loads it from the
        /// per-user or shared file.
        /// </summary>
        private ZallaFen.IniFileHandler _iniFileHandler;
        /// <summary>
        /// Separate per-user store for saved window positions, keyed by form name.
        /// </summary>
        private ZallaFen.IniFileHandler _winIniFileHandler;
        /// <summary>
        /// Loaded lazily by Translate from LanguageFile. While it stays null, every text keeps its
        /// default.
        /// </summary>
        private ZallaFen.IniFileHandler _languageFileHandler;

        /// <summary>
        /// Rebuilt from the shortcut settings by RefillHotKeyList; each entry except copy and paste
        /// carries the tag of the toolbar button it mirrors.
        /// </summary>
        private List<ZallaFen.HotKey> _lstHotKeys;
        private List<CommandBarButton> _lstButtons;

        /// <summary>
        /// Cached API client built by OpenAIClient. Once it exists it is reused, even if the key or
        /// organisation setting changes later.
        /// </summary>
        private SDOpenAI.OpenAIApiClient  mclsOpenAI;
        /// <summary>
        /// Result of the last synchronous completion. GetCompletitionMethod and
        /// GetCompletitionMethodComplex write it, and GetOpenAICompletitionTask reads it after the
        /// wait has ended.
        /// </summary>
        private SDOpenAI.OpenAIResponse  msResponse;
        /// <summary>
        /// Background requests that have started but not yet been matched by their finished event.
        /// Every access is wrapped in a lock because the finished event may arrive from another
        /// thread.
        /// </summary>
        private List<SDOpenAI.OpenAIBackgroundTask> lstOpenAIBackgroundTask = new List<SDOpenAI.OpenAIBackgroundTask>();


        #region VBE Parameters
        
        /// <summary>
        /// Host application. LoadVBEEnvironment, CheckVBEGui and SetupGui read its Session
        /// directly, so it must be set before those are called.
        /// </summary>
        _Outlook.Application _clsOutlookAppplication;
        /// <summary>
        /// Filled on first use by HasVBProject through NetOfficeHelpers.GetVBE; later calls reuse
        /// it.
        /// </summary>
        VBE _clsVBE = null;

        private AddIn _AddInInst = null;


        /// <summary>
        /// Hook object created by StartVBEServices and cleared by StopVBEServices; at most one
        /// instance is kept.
        /// </summary>
        private VBEditor.Events.VbeNativeServices _vbServices;

        /// <summary>
        /// Loaded lazily by LoadVBEEnvironment; module saves reload single modules into it.
        /// </summary>
        private ZallaFen.VBE.VBEEnvironment _vbeEnvironment;
        #endregion VBE Parameters

        
        #region Constructors and Destructors
        /// <summary>
        /// The two lists are created here so that RefillHotKeyList can clear them and callers can
        /// add buttons without null checks.
        /// </summary>
        public Setting()
        {
            _exHandler = new ZallaFen.ExHandler();

            _exHandler.BaseName = "SDOpenAIAddIn";
            _exHandler.DialogTitle = _exHandler.BaseName;
            _exHandler.ErrorMessagesLevel = ZallaFen.ExHandler.enuMessageLevel.Info;

           _lstHotKeys = new List<ZallaFen.HotKey>();
           _lstButtons = new List<CommandBarButton>();
        }

        public static string AddInDisplayName(string _addinName)
        {
            string sVersionText = "";

            Version v = AddInVersion;

            sVersionText = v.Major.ToString() + "." + v.Minor.ToString() + "." + v.Build.ToString();
            return _addinName + " " + sVersionText;
        }

        /// <summary>
        /// Falls back to 0.0.0 when the assembly name cannot be read, so AddInDisplayName always
        /// gets a usable version.
        /// </summary>
        public static Version AddInVersion
        {
            get 
            {
                Version v = new Version(0,0,0);

                try
                {
                    v = Assembly.GetExecutingAssembly().GetName().Version;
                }

                catch (Exception)
                {

                }

                return v;
            }
        }
        
        /// <summary>
        /// Name of the command bar that CheckVBEGui looks for; when no bar with this name exists,
        /// the GUI is built again.
        /// </summary>
        public static string AddInBarName
        {
            get { return "SDOpenAI"; }
        }

        /// <summary>
        /// Created on first read, so LoadLicense can call ReadLine without preparing the handler
        /// first.
        /// </summary>
        public LizenzDatei LizFileHandler
        {
            get
            {
                if (_lizFileHandler == null)
                {
                    _lizFileHandler = new LizenzDatei();
                }
                    
                return _lizFileHandler;
            }
            set { _lizFileHandler = value; }
        }

        /// <summary>
        /// Read from the settings file on every access. An empty value stops OpenAIClient from
        /// building a client.
        /// </summary>
        public string OpenAIApiKey
        {
            get 
            { 
                return ZallaFen.DataHandler.CString(IniFileHandler.GetValue("OpenAIApiKey", "")); 
            }
            set { IniFileHandler.SetValue("OpenAIApiKey", value); }
        }

        public string OpenAIOrganisation
        {
            get
            {
                return ZallaFen.DataHandler.CString(IniFileHandler.GetValue("OpenAIOrganisation", ""));
            }
            set { IniFileHandler.SetValue("OpenAIOrganisation", value); }
        }

        /// <summary>
        /// Builds the client once, only when an API key is set and the add-in is licensed;
        /// otherwise it returns null, and callers test for that. Every read clears the client's
        /// prompts and answers, so each caller gets a client with no conversation history. It also
        /// resets the engine to OpenAIDefaultCodeEngine whenever the module-context option is on.
        /// </summary>
        public SDOpenAI.OpenAIApiClient OpenAIClient
        {
            get
            {

                if (mclsOpenAI == null)
                {
                    if (string.IsNullOrEmpty(OpenAIApiKey) == false && IsLicensed == true)
                    {
                        mclsOpenAI = new SDOpenAI.OpenAIApiClient(OpenAIApiKey, OpenAIOrganisation);
                        // Starting engine for a new client; the code-context option and the
                        // completion methods overwrite it.
                        mclsOpenAI.Engine = "gpt-3.5-turbo-instruct";
                        
                    }
                }

                if (mclsOpenAI == null)
                {
                    return null;
                }
                
                if (OpenAI_UseCodeContext == true)
                {
                    mclsOpenAI.Engine = OpenAIDefaultCodeEngine;
                }


                // Runs on every read, so anything inserted into the client must be added after the
                // caller's last read of this property.
                mclsOpenAI.ClearPromptsAndAnswers();
                return mclsOpenAI;
            }
        }
        
        public string OpenAIDefaultCodeEngine
        {
            get { return ZallaFen.DataHandler.CString(IniFileHandler.GetValue("OpenAIDefaultCodeEngine", "gpt-3.5-turbo")); }
            set { IniFileHandler.SetValue("OpenAIDefaultCodeEngine", value); }
        }

        /// <summary>
        /// Stored under the key OpenAI_UseModuleContext and not under the property name, so a
        /// rename must keep that key to preserve saved settings.
        /// </summary>
        public bool OpenAI_UseCodeContext
        {
            get { return ZallaFen.DataHandler.CBoolean(IniFileHandler.GetValue("OpenAI_UseModuleContext", false)); }
            set { IniFileHandler.SetValue("OpenAI_UseModuleContext", value); }
        }

        /// <summary>
        /// Defaults to true when the key is missing.
        /// </summary>
        public bool OpenAIStreamResults
        {
            get { return ZallaFen.DataHandler.CBoolean(IniFileHandler.GetValue("OpenAIStreamResults", true)); }
            set { IniFileHandler.SetValue("OpenAIStreamResults", value); }
        }

        public _Outlook.Application OutlookApplication
        {
            get { return _clsOutlookAppplication; }
            set { _clsOutlookAppplication = value; }
        }

        public AddIn AddInInst
        {
            get { return _AddInInst; }
            set { _AddInInst = value; }
        }


        public List<ZallaFen.HotKey> HotKeyList
        {
            get { return _lstHotKeys; }
           set { _lstHotKeys = value; }
        }



        public List<CommandBarButton> CommandBarButtonList
        {
            get { return _lstButtons; }
            set { _lstButtons = value; }
        }

        /// <summary>
        /// Path of the language file. An empty value turns off every Translate lookup, and callers
        /// test it before translating.
        /// </summary>
        public string LanguageFile
        {
            get { return ZallaFen.DataHandler.CString(IniFileHandler.GetValue("LanguageFile","")); }
            set { IniFileHandler.SetValue("LanguageFile",value); }
        }

        

        /// <summary>
        /// Read from the settings file on each LogEvent call, so changing it takes effect without a
        /// restart.
        /// </summary>
        public bool EnableLogging
        {
            get { return ZallaFen.DataHandler.CBoolean(IniFileHandler.GetValue("EnableLogging", false)); }
            set { IniFileHandler.SetValue("EnableLogging", value); }
        }

        public bool ShowUserRibbon
        {
            get { return ZallaFen.DataHandler.CBoolean(IniFileHandler.GetValue("ShowUserRibbon", true)); }
            set { IniFileHandler.SetValue("ShowUserRibbon", value); }
        }

        public bool UseCodeAlternatives
        {
            get { return ZallaFen.DataHandler.CBoolean(IniFileHandler.GetValue("UseCodeAlternatives", false)); }
            set { IniFileHandler.SetValue("UseCodeAlternatives", value); }
        }

        /// <summary>
        /// Each shortcut property holds a string that ZallaFen.HotKey.Parse understands; an empty
        /// string means no hotkey. The keys use the ShortcutVBE_ prefix plus the tag of the
        /// matching toolbar button.
        /// </summary>
        public string Shortcut_OpenAIChat
        {
            get { return ZallaFen.DataHandler.CString(IniFileHandler.GetValue("ShortcutVBE_BarButton_SDOpenAI_Chat","")); }
            set { IniFileHandler.SetValue("ShortcutVBE_BarButton_SDOpenAI_Chat", value); }
        }

        public string Shortcut_ExplainCode
        {
            get { return ZallaFen.DataHandler.CString(IniFileHandler.GetValue("ShortcutVBE_BarButton_Explain_Code", "")); }
            set { IniFileHandler.SetValue("ShortcutVBE_BarButton_Explain_Code", value); }
        }

        public string Shortcut_CompleteCode
        {
            get { return ZallaFen.DataHandler.CString(IniFileHandler.GetValue("ShortcutVBE_BarButton_Complete_Code", "")); }
            set { IniFileHandler.SetValue("ShortcutVBE_BarButton_Complete_Code", value); }
        }

        public string Shortcut_OptimizeCode
        {
            get { return ZallaFen.DataHandler.CString(IniFileHandler.GetValue("ShortcutVBE_BarButton_Optimize_Code", "")); }
            set { IniFileHandler.SetValue("ShortcutVBE_BarButton_Optimize_Code", value); }
        }

        public string Shortcut_OpenCodeWindow
        {
            get { return ZallaFen.DataHandler.CString(IniFileHandler.GetValue("ShortcutVBE_BarButton_Open_CodeWindow", "")); }
            set { IniFileHandler.SetValue("ShortcutVBE_BarButton_Open_CodeWindow", value); }
        }

        /// <summary>
        /// Unlike the button shortcuts, the copy and paste keys carry no button tag in their name,
        /// and RefillHotKeyList gives them no ButtonTag.
        /// </summary>
        public string Shortcut_CopyCode
        {
            get { return ZallaFen.DataHandler.CString(IniFileHandler.GetValue("Shortcut_CopyCode", "")); }
            set { IniFileHandler.SetValue("Shortcut_CopyCode", value); }
        }

        public string Shortcut_PasteCode
        {
            get { return ZallaFen.DataHandler.CString(IniFileHandler.GetValue("Shortcut_PasteCode", "")); }
            set { IniFileHandler.SetValue("Shortcut_PasteCode", value); }
        }






        public string AddInPath
        {
            get { return _AddInPath; }
            set { _AddInPath = value; }
        }

        /// <summary>
        /// The license file System.liz sits in the add-in folder; AddSlashToPath joins the folder
        /// and the file name.
        /// </summary>
        public string AddInLicensePath
        {
            get { return ZallaFen.Routines.AddSlashToPath(_AddInPath, true) + "System.liz"; }
        }

        public string AddInRegistryPath
        {
            get { return _AddInRegistryPath; }
            set { _AddInRegistryPath = value; }
        }

        public string AddInProgId
        {
            get { return _AddInProgId; }
            set { _AddInProgId = value; }
        }
        
        public string AddInName
        {
            get { return _AddInName; }
            set { _AddInName = value; }
        }

        /// <summary>
        /// Read-only, because only the editor window event is allowed to change this state.
        /// </summary>
        public bool IsVBEActive
        {
            get { return _isVBEActive; }
        }

        public bool IsLicensed
        {
            get { return _isLicensed; }
            set { _isLicensed = value; }
        }

        public string LicenseKey
        {
            get { return _LicenseKey; }
            set { _LicenseKey = value; }
        }

        public string LicenseCompanyName
        {
            get { return _LicenseCompanyName; }
            set { _LicenseCompanyName = value; }
        }

        public string SkinName
        {
            get { return _skinName; }
            set { _skinName = value; }
        }
        
        
        public ZallaFen.ExHandler ExHandler
        {
            get { return _exHandler; }
            set { _exHandler = value; }
        }

        

        
        #endregion Constructors and Destructors

        #region Public Properties
        
        public ImageList ImageList16
        {
            get { return _imageList16; }
            set { _imageList16 = value; }
        }

        public ImageList ImageList32
        {
            get { return _imageList32; }
            set { _imageList32 = value; }
        }

        public StreamWriter LogFileHandler
        {
            get { return _logFileHandler; }
            set { _logFileHandler = value; }
        }


        /// <summary>
        /// Lazily creates an empty handler, so a read before InitSettings returns defaults instead
        /// of failing. InitSettings checks the field and not this property, so it loads the file
        /// only while nothing has touched the property yet.
        /// </summary>
        public ZallaFen.IniFileHandler IniFileHandler
        {
            get
            {
                if (_iniFileHandler == null)
                {
                    _iniFileHandler = new ZallaFen.IniFileHandler();
                }
                    

                return _iniFileHandler;
            }
            set { _iniFileHandler = value; }
        }

        /// <summary>
        /// Same lazy creation as IniFileHandler. SaveFormPosition and RestoreFormPosition use the
        /// field instead, so they do nothing until this store exists.
        /// </summary>
        public ZallaFen.IniFileHandler WinIniFileHandler
        {
            get
            {
                if (_winIniFileHandler == null)
                {
                    _winIniFileHandler = new ZallaFen.IniFileHandler();
                }
                    
                return _winIniFileHandler;
            }
            set { _winIniFileHandler = value; }
        }

        /// <summary>
        /// Creating an empty handler here replaces the file load in Translate, which loads only
        /// while the field is null.
        /// </summary>
        public ZallaFen.IniFileHandler LanguageFileHandler
        {
            get
            {
                if (_languageFileHandler == null)
                {
                    _languageFileHandler = new ZallaFen.IniFileHandler();
                }
                    

                return _languageFileHandler;
            }
            set { _languageFileHandler = value; }
        }

        public VBE VBE
        {
            get { return _clsVBE; }
           set { _clsVBE = value; }
        }

        public ZallaFen.VBE.VBEEnvironment VBEEnvironment
        {
            get { return _vbeEnvironment; }
            set
            {
                _vbeEnvironment = value;
            }
        }

        public VBEditor.Events.VbeNativeServices VBEServices
        {
            get { return _vbServices; }
            set
            {
                _vbServices = value;
            }
        }


        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Flushes the log, then writes both settings stores. Any exception is caught and logged,
        /// so callers never see a failure.
        /// </summary>
        public void SaveAllSettings()
        {
            try
            {
                if (LogFileHandler != null)
                {
                    LogFileHandler.Flush();
                }
                  
                // Writes the main settings only when its path differs from SDOpenAI.ini in the
                // add-in folder. A handler read from that exact file is therefore never written
                // back.
                if (IniFileHandler != null & IniFileHandler.FilePath != ZallaFen.Routines.AddSlashToPath(AddInPath, true) + "SDOpenAI.ini")
                {
                    IniFileHandler.Write(ZallaFen.IniFileHandler.enuExHandling.Global);
                }
                    

                if (WinIniFileHandler != null)
                {
                    WinIniFileHandler.Write(ZallaFen.IniFileHandler.enuExHandling.Global);
                }
                   

            }
            catch (Exception ex)
            {
                // Errors here are logged under the name OnDisconnection, which is the label to
                // search for in the log.
                StoreLastError(ex, "OnDisconnection",LogFileHandler);
            }

        }

        /// <summary>
        /// Appends the message with the local time in parentheses, plus a dashed separator line
        /// unless bAddEndLine is false. It writes nothing when logging is off or InitSettings has
        /// not opened the log.
        /// </summary>
        public void LogEvent(string sEventMessage, bool bAddEndLine = true)
        {
            if (EnableLogging == true && _logFileHandler != null)
            {
                _logFileHandler.WriteLine(sEventMessage + " (" + DateTime.Now.ToString() + ")");
                if (bAddEndLine == true)
                {
                    _logFileHandler.WriteLine("------------------------------------");
                }
                
            }
        }

        /// <summary>
        /// Formats the exception at the handler's configured message level and shows it with
        /// ExHandler.BaseName as the title.
        /// </summary>
        public void ShowError (Exception ex)
        {
            MessageBox.Show(ZallaFen.ExHandlerFunctions.ExMessage(ex, ExHandler.ErrorMessagesLevel),
               ExHandler.BaseName,
               MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Builds a mailto URI with the subject and optional body escaped through
        /// Uri.EscapeDataString, then lets the shell open the default mail program. For example,
        /// the subject "My AddIn" becomes subject=My%20AddIn; a null subject becomes an empty one.
        /// </summary>
        public void SendEmail(string subject, string body = "")
        {
            const string email = "office@vendor.example";

            string mailTo = "mailto:"
                   + email + "?subject="
                   + Uri.EscapeDataString(subject ?? "");

            if (!string.IsNullOrEmpty(body))
            {
                mailTo += "&body=" + Uri.EscapeDataString(body);
            }

            System.Diagnostics.Process.Start(mailTo);
        }

        /// <summary>
        /// Stores the position as Top:Left:Width:Height under the form's Name, for example
        /// "120:300:800:600". A maximized form stores the word Maximized instead, so its size is
        /// not saved.
        /// </summary>
        public void SaveFormPosition(Form frmX)
        {
            try
            {
                if (_winIniFileHandler != null)
                {
                    string sPos = ZallaFen.DataHandler.CString(frmX.Top) + ":" +
                                  ZallaFen.DataHandler.CString(frmX.Left) + ":" +
                                  ZallaFen.DataHandler.CString(frmX.Width) + ":" +
                                  ZallaFen.DataHandler.CString(frmX.Height);

                    if (frmX.WindowState == FormWindowState.Maximized)
                    {
                        sPos = "Maximized";
                    }
                    _winIniFileHandler.SetValue(frmX.Name, sPos);
                }
            }
            catch (Exception ex)
            {
                AddInHelpers.StoreLastError(ex, this, "SaveFormPosition");
            }
        }

        /// <summary>
        /// Reverses SaveFormPosition. Maximized restores the window state; otherwise the four
        /// colon-separated numbers are applied with manual start position. A value with fewer than
        /// four parts throws on indexing, and the catch logs it and leaves the form as it was.
        /// </summary>
        public void RestoreFormPosition(Form frmX)
        {
            try
            {
                if (_winIniFileHandler != null)
                {
                    string sPosData = ZallaFen.DataHandler.CString(_winIniFileHandler.GetValue(frmX.Name, ""));

                    if (string.IsNullOrEmpty(sPosData) == false)
                    {
                        if (sPosData == "Maximized")
                        {
                            frmX.WindowState = FormWindowState.Maximized;
                        }
                        else
                        {
                            frmX.StartPosition = FormStartPosition.Manual;

                            string[] sPosDataArr = sPosData.Split(':');

                            // Only values above zero are applied. For "100:-1920:800:600", Top
                            // becomes 100, Left keeps its designer value, Width becomes 800 and
                            // Height becomes 600.
                            if (ZallaFen.DataHandler.CInt(sPosDataArr[0]) > 0)
                            {
                                frmX.Top = ZallaFen.DataHandler.CInt(sPosDataArr[0]);
                            }

                            if (ZallaFen.DataHandler.CInt(sPosDataArr[1]) > 0)
                            {
                                frmX.Left = ZallaFen.DataHandler.CInt(sPosDataArr[1]);
                            }

                            if (ZallaFen.DataHandler.CInt(sPosDataArr[2]) > 0)
                            {
                                frmX.Width = ZallaFen.DataHandler.CInt(sPosDataArr[2]);
                            }

                            if (ZallaFen.DataHandler.CInt(sPosDataArr[3]) > 0)
                            {
                                frmX.Height = ZallaFen.DataHandler.CInt(sPosDataArr[3]);
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                AddInHelpers.StoreLastError(ex, this, "RestoreFormPosition");
            }
        }

        /// <summary>
        /// Builds the environment only when none exists or bForceReload is set, and only while the
        /// Outlook session exists. There is no catch, so a null OutlookApplication throws to the
        /// caller.
        /// </summary>
        public void LoadVBEEnvironment(bool bForceReload = false)
        {
            if (VBEEnvironment == null || bForceReload == true)
            {
                if (_clsOutlookAppplication.Session != null)
                {
                    LogEvent("Loading VBE Environment...");
                    VBEEnvironment = new ZallaFen.VBE.VBEEnvironment(OutlookApplication);

                    VBEEnvironment.LogFileHandler = LogFileHandler;

                    // The handler is attached before ReloadEnvironment starts, so the finished
                    // notification cannot be missed.
                    VBEEnvironment.ReloadEnvironmentTask_Finished += ReloadVBEEnvironmentTask_Finished;
                    VBEEnvironment.ReloadEnvironment();
                }

            }
        }
        /// <summary>
        /// Reports true once a VBE object could be obtained and cached, and false when there is no
        /// Outlook application or the lookup throws.
        /// </summary>
        public bool HasVBProject()
        {
            bool bHasVBProject = false;

            try
            {
                // HINWEIS: VBE muss erst aufgerufen werden

                if (OutlookApplication != null)
                {
                    if (VBE == null)
                    {
                        VBE = ZallaFen.NetOfficeHelpers.GetVBE(this);
                    }

                    if (VBE != null)
                    {
                        bHasVBProject = true;
                    }
                } 
            }
            catch (Exception ex)
            {
                AddInHelpers.StoreLastError(ex, this, "HasVBProject");
            }
            return bHasVBProject;
        }
        /// <summary>
        /// Fills each empty identity value from the LorbeLia constants and loads the images. It
        /// then opens the settings, window-position and log files in that order; every later step
        /// depends on AddInPath being set first. An exception is logged and stops the remaining
        /// steps.
        /// </summary>
        public void InitSettings()
        {
            try
            {
                if (string.IsNullOrEmpty(AddInPath) == true)
                {
                    AddInPath = GetAddInPath();
                }


                if (string.IsNullOrEmpty(AddInName) == true)
                {
                    AddInName = LorbeLia._addinName;
                }

                if (string.IsNullOrEmpty(AddInProgId) == true)
                {
                    AddInProgId = LorbeLia._progId;
                }

                if (string.IsNullOrEmpty(AddInRegistryPath) == true)
                {
                    AddInRegistryPath = LorbeLia._addinRegistryKey;
                }


                if (ImageList16 == null)
                {
                    ImageList16 = SDImages.ImageLoader.GetImageList16;
                }

                if (ImageList32 == null)
                {
                    ImageList32 = SDImages.ImageLoader.GetImageList32;
                }

                // The Windows user name is put into every file name below, so each user keeps
                // separate settings and logs in the same folder.
                string sWindowsUserName = ZallaFen.RoutinesWin32.WindowsUserName;



                // Inifile handler

                if (_iniFileHandler == null)
                {

                    // With AddInPath "A", base name "S" and user "U", the candidates are A\S_U.ini
                    // and A\S.ini. The per-user file wins when it exists.
                    string iniFilePathUser = ZallaFen.Routines.AddSlashToPath(AddInPath, true) + LorbeLia._iniFile + "_" + sWindowsUserName + ".ini";
                    string iniFilePath = ZallaFen.Routines.AddSlashToPath(AddInPath, true) + LorbeLia._iniFile + ".ini";

                    if (File.Exists(iniFilePathUser) == true)
                    {
                        IniFileHandler.Read(iniFilePathUser, ZallaFen.IniFileHandler.enuExHandling.No);
                    }
                    else
                    {
                        if (File.Exists(iniFilePath) == true)
                        {
                            IniFileHandler.Read(iniFilePath, ZallaFen.IniFileHandler.enuExHandling.No);
                        }
                        else
                        {
                            // When neither file exists, the per-user path is read anyway. This
                            // ties the handler to that path, so a later write targets the per-user
                            // file and not the shared one.
                            IniFileHandler.Read(iniFilePathUser, ZallaFen.IniFileHandler.enuExHandling.No);
                        }
                    }
                }

                // Winfile handler

                if (_winIniFileHandler == null)
                {
                    // The window-position file is always per user, and no shared fallback exists.
                    string iniAppWinFilePath = ZallaFen.Routines.AddSlashToPath(AddInPath, true) + LorbeLia._winIniFile + "_" + sWindowsUserName + ".ini";
                    WinIniFileHandler.Read(iniAppWinFilePath, ZallaFen.IniFileHandler.enuExHandling.No);
                }



                // Log file
                if (LogFileHandler == null)
                {
                    // Opened in append mode with UTF-8, so earlier log entries are kept across
                    // sessions. AutoFlush writes every LogEvent line straight to disk.
                    LogFileHandler = new StreamWriter(ZallaFen.Routines.AddSlashToPath(AddInPath, true) + LorbeLia._logFile + "_" + sWindowsUserName + ".txt", true, Encoding.UTF8);
                    LogFileHandler.AutoFlush = true;
                }
            }
            catch (Exception ex)
            {
                StoreLastError(ex, "InitSettings", LogFileHandler);
            }

        }

        /// <summary>
        /// legt den Registry-Schlüssel des AddIns an bzw. öffnet ihn
        /// </summary>
        public bool CheckDefaultRegistryKey()
        {
            bool bResult = false;

            try
            {
                // CreateSubKey opens the key under HKEY_CURRENT_USER or creates it, with
                // read/write access to the subtree. Any exception only makes the method return
                // false.
                Microsoft.Win32.RegistryKey resultKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(
                    _AddInRegistryPath + _AddInProgId,
                    Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);

                if (resultKey != null)
                {
                    bResult = true;
                }
            }
            catch (Exception)
            {
            }

            return bResult;
        }

        /// <summary>
        /// Checks the license file first; without it, the method falls back to a 30-day trial.
        /// Returns at once when already licensed. It uses the _iniFileHandler field directly, so
        /// InitSettings must have run, otherwise the trial branch throws and the failure prompt
        /// appears.
        /// </summary>
        public void LoadLicense(bool bShowMessage = true)
        {
            try
            {
                if (_isLicensed == true)
                {
                    // wenn es bereits verifiziert ist, nicht erneut berechnen
                    return;
                }

                LogEvent("Loading license file...");

                string sLicFilePath = AddInLicensePath;
                ZallaFen.Encryption.SDEncryption sdEncryptionClass = new ZallaFen.Encryption.SDEncryption();

                if (File.Exists(sLicFilePath) == true)
                {

                    _LicenseCompanyName = LizFileHandler.ReadLine(sLicFilePath, 1).Replace("***", "");
                    string sBez = sdEncryptionClass.Decrypt(LizFileHandler.ReadLine(sLicFilePath, 2));
                    string sAnz = sdEncryptionClass.Decrypt(LizFileHandler.ReadLine(sLicFilePath, 3));
                    string sCounter = sdEncryptionClass.Decrypt(LizFileHandler.ReadLine(sLicFilePath, 4));
                    string sCheckKey = sdEncryptionClass.Decrypt(LizFileHandler.ReadLine(sLicFilePath, 5));

                    // The handler is dropped once the five lines have been read; LizFileHandler
                    // will make a new one if the file is read again.
                    LizFileHandler = null;

                    int iAnz = 6;

                    if (ZallaFen.RoutinesWin32.OSInfo.IsWindowsServer() == true)
                    {
                        // defaltwert für jeden Arbeitsplatz 6 pro Server 12
                        iAnz = 12;
                    }

                    // The integer part of the counter, times the per-seat factor, times the
                    // numeric license value must equal the check value. For example, counter
                    // "3.1", factor 6 and value "100" give 3 × 6 × 100 = 1800, and on a server the
                    // factor 12 gives 3600.
                    int iChk = ZallaFen.DataHandler.CInt(sCounter.Split('.')[0]) * iAnz * ZallaFen.DataHandler.CInt(sBez);

                    // A product of zero is rejected, so a file whose decrypted values do not
                    // convert to numbers cannot license the add-in.
                    if (ZallaFen.DataHandler.CInt(sCheckKey) == iChk && iChk != 0)
                    {
                        _LicenseKey = sBez;
                        _isLicensed = true;
                    }
                }
                else
                {
                    // The trial start date is stored, encrypted, both in the settings file and in
                    // the registry under this key.
                    string sDemoIniKey = "TrailStartDate";

                    DateTime runDate = DateTime.Today;
                    // Read through the field, not the lazy property, so it relies on InitSettings
                    // having created the handler.
                    string sIniString = ZallaFen.DataHandler.CString(_iniFileHandler.GetValue(sDemoIniKey, ""));
                    string sRegString = "";

                    CheckDefaultRegistryKey();

                    Microsoft.Win32.RegistryKey registryKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(_AddInRegistryPath + _AddInProgId, true);

                    if (registryKey != null)
                    {
                        sRegString = ZallaFen.DataHandler.CString(registryKey.GetValue(sDemoIniKey, ""));
                       
                    }

                    // Only when both copies are empty is this the first run. Both get the same
                    // encrypted start date, and the add-in is licensed with a label showing the
                    // end date 30 days on.
                    if (string.IsNullOrEmpty(sIniString) == true && string.IsNullOrEmpty(sRegString) == true) 
                    {
                        LogEvent("Generate Demo - " + runDate.AddDays(30).ToShortDateString());
                        string sNewEncryptedDemoDate = sdEncryptionClass.Encrypt(runDate.ToShortDateString());

                        _iniFileHandler.SetValue(sDemoIniKey, sNewEncryptedDemoDate);
                        registryKey.SetValue(sDemoIniKey, sNewEncryptedDemoDate);

                        _LicenseKey = "DEMO - " + runDate.AddDays(30).ToShortDateString();
                        _isLicensed = true;  // Demo wird zugelassen
                    }
                    else
                    {
                        // Demo wurde bereits mal gestartet

                        LogEvent("License Dates : (Ini-->" + sIniString + ", Registry-->" + sRegString + ")");

                        if (sIniString == sRegString) // Vorgaben aus Ini File und Registry File müssen übereinstimmen
                        {
                            // The two copies are compared in encrypted form. Only after they match
                            // is the ini copy decrypted and converted to a date.
                            DateTime dtDemoDate = ZallaFen.DataHandler.CDate(sdEncryptionClass.Decrypt(sIniString));

                            // The trial runs as long as start plus 30 days is not before today.
                            // With a start on day D, day D+30 is still allowed and day D+31 is
                            // expired.
                            if (dtDemoDate.AddDays(30) < runDate)
                            {
                                if (MessageBox.Show("DEMO License expired !" + Environment.NewLine + "Please contact office@vendor.example" + Environment.NewLine + "Would you like to order a license ?", _AddInName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                                {
                                    string sEdition = "Standard Edition";

                                    if (ZallaFen.RoutinesWin32.OSInfo.IsWindowsServer() == true)
                                    {
                                        sEdition = "Server Edition";
                                    }

                                    SendEmail(_AddInName, sEdition);
                                }
                            }
                            else
                            {
                                _LicenseKey = "DEMO - " + dtDemoDate.AddDays(30).ToShortDateString();
                                _isLicensed = true;  // Demo wird zugelassen
                            }
                        }
                        else
                        {
                            if (MessageBox.Show("Licensing failed !" + Environment.NewLine + "Please contact office@vendor.example" + Environment.NewLine + "Would you like to write an email ?", _AddInName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                            {
                                SendEmail(_AddInName);
                            }
                        }
                    }
                }



            }
            catch (Exception ex)
            {
                // Any exception during the check shows the failure prompt and, on Yes, puts the
                // formatted error into the mail body. IsLicensed stays false.
                if (MessageBox.Show("Licensing failed !" + Environment.NewLine + "Please contact office@vendor.example" + Environment.NewLine + "Would you like to write an email ?", _AddInName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    string emailText = "Error: " + ZallaFen.ExHandlerFunctions.ExMessage(ex, ExHandler.ErrorMessagesLevel) + Environment.NewLine;
                    SendEmail(_AddInName, emailText);
                }

            }
        }

        /// <summary>
        /// Runs a completion synchronously behind a wait form and returns the trimmed text of
        /// msResponse, or an empty string when it is null. The wait text defaults to "Bitte warten
        /// ..." and is translated only when a language file is set.
        /// </summary>
        public string GetOpenAICompletitionTask(string sMessage)
        {
            LogEvent("GetOpenAICompletitionTask: " + sMessage);

            string sWaitMessage = "Bitte warten ...";

            

            if (string.IsNullOrEmpty(LanguageFile) == false)
            {
                sWaitMessage = Translate("OpenAI_WaitMessage", sWaitMessage);
            }

            // A message holding the ||**|| separator carries a previous answer, so it goes to
            // GetCompletitionMethodComplex.
            if (sMessage.Contains("||**||") == true)
            {
                ZallaFen.frmWaitForm.ShowWaitForm(_AddInName, sWaitMessage);
                Action<string> executeAction = GetCompletitionMethodComplex;
                var requestCompletitionTask = Task.Factory.StartNew(() => executeAction(sMessage));
                // Wait blocks the calling thread until the task is done. An exception inside the
                // task therefore surfaces here as an AggregateException.
                requestCompletitionTask.Wait();

                ZallaFen.frmWaitForm.CloseForm();
            }
            else
            {
                Action<string> executeAction = GetCompletitionMethod;
                // In the plain case the wait form itself runs the action while shown modally, and
                // disposal after ShowDialog closes it.
                using (ZallaFen.frmWaitForm frm = new ZallaFen.frmWaitForm(executeAction, sMessage, sWaitMessage, _AddInName))
                {
                    // default - CenterScreen
                    frm.StartPosition = FormStartPosition.CenterScreen;
                    frm.ShowDialog();
                }
            }


            // Reads the shared field that the action wrote, so the returned text belongs to the
            // last completion that set it.
            if (msResponse != null)
            {
                return msResponse.ToString().Trim();
            }
            else
            {
                return "";
            }


        }

        /// <summary>
        /// Does nothing when no client can be built, for example when there is no key or no
        /// license. The answer goes to msResponse instead of being returned.
        /// </summary>
        private void GetCompletitionMethod(string sMessage)
        {

            // Each read of OpenAIClient clears the client's history, so the null check and the
            // following assignment both start the conversation empty.
            if (OpenAIClient != null)
            {
                SDOpenAI.OpenAIApiClient clsOpenAI = OpenAIClient;
                clsOpenAI.Engine = OpenAIDefaultCodeEngine;
                msResponse = clsOpenAI.GetCompletionResult(sMessage);
            }

        }

        /// <summary>
        /// Restores a conversation of one earlier answer and one new prompt, then stores the
        /// completion in msResponse.
        /// </summary>
        private void GetCompletitionMethodComplex(string sMessage)
        {

            if (OpenAIClient != null)
            {
                // The message has the form "previous answer||**||new prompt". Empty pieces are
                // kept, so there are always two parts, even with nothing before or after the
                // separator.
                string[] parts = sMessage.Split(new string[] { "||**||" }, StringSplitOptions.None);

                SDOpenAI.OpenAIApiClient clsOpenAI = OpenAIClient;
                clsOpenAI.Engine = OpenAIDefaultCodeEngine;

                // The earlier answer is inserted after the last read of OpenAIClient, because each
                // read clears prompts and answers and would drop it.
                clsOpenAI.InsertAnswer(parts[0]);

                msResponse = clsOpenAI.GetCompletionResult(parts[1]);
            }


        }


        /// <summary>
        /// Background task for OpenAIAPI is created to improve response time on multiple calls mainly for Code completion usage.
        /// The class is referenced by lstOpenAIBackgroundTask with the current background task so multiple calls can be handled easily and easier
        /// </summary>
        /// <param name="sMessage">Message to send to OpenAIAPI</param>
        /// <param name="context">Additional content for the task like context on where the call is from like CodeCompletion</param>
        /// <param name="codeSelection">Used to save detail information on where the code comes from like line numbers, module and part information</param>
        public void GetOpenAICompletitionTaskBackground(string sMessage, object context, ZallaFen.VBE.VBECodeSelection codeSelection, bool bUseCurrentContext = false, string sOverrideContext="")
        {
            // The completion form is shown before the request starts, so the finished handler can
            // find it open when the answer arrives.
            AddInHelpers.ShowForm("frmCodeCompletion", this);

            SDOpenAI.OpenAIBackgroundTask newTask = new SDOpenAI.OpenAIBackgroundTask(this);

            newTask.CurrentContext = context;
            newTask.CurrentSelection = codeSelection;
            newTask.UseAlternative = UseCodeAlternatives;

            string sCode = "";

            // Context code is taken from the selection only when the caller asks for it and a
            // selection exists; the whole module is the fallback.
            if (bUseCurrentContext == true & codeSelection != null)
            {
                sCode = AddInHelpers.GetCode_ContextFromSelection(this, codeSelection);
                
                if (string.IsNullOrEmpty(sCode) == true)
                {
                    // Wenn die Position innerhalb einer Klasse aber nicht innerhalb einer Methode steht
                    sCode = ZallaFen.NetOfficeHelpers.GetCode_ModuleCode(this, codeSelection.Modulename);
                }

                
            }

            // A non-empty override replaces any context found from the selection.
            if (string.IsNullOrEmpty(sOverrideContext) == false)
            {
                sCode = sOverrideContext;
            }

            if (string.IsNullOrEmpty(sCode) == false)
            {
                LogEvent("VBACodeCompletionContext: " + sCode);

                string sCompleteContextMessage = SDOpenAI.OpenAIHelpers.Prompts["VBACodeCompletionContext"];
                if (string.IsNullOrEmpty(LanguageFile) == false)
                {
                    sCompleteContextMessage = Translate("OpenAI_Prompt_complete_context", sCompleteContextMessage);
                }

                if (string.IsNullOrEmpty(sCompleteContextMessage) == false)
                {
                    // The start message is the context prompt, a space and the code. It is left
                    // unset when there is no code or the prompt text is empty.
                    newTask.StartMessage =  sCompleteContextMessage + " " + sCode;
                }
                
            }
            
            
            // The handler is attached and the task is added to the list before the request starts,
            // so an early finish still finds the task in the list.
            newTask.OpenAIBackgroundTask_Finished += newTask_OpenAIBackgroundTask_Finished;
            lock (lstOpenAIBackgroundTask)
            {
                lstOpenAIBackgroundTask.Add(newTask);
            }
            
            newTask.StartOpenAICompletitionTaskBackground(sMessage);
        }

        /// <summary>
        /// Matches the finished task by thread id, removes it from the list and acts on its context
        /// value. Only the context "CodeCompletion" leads to an action; other contexts are just
        /// removed. Exceptions are logged instead of rethrown because this runs from the task's
        /// event.
        /// </summary>
        void newTask_OpenAIBackgroundTask_Finished(object sender, SDOpenAI.OpenAIBackgroundTaskEventArgs e)
        {
            try
            {
                LogEvent("OpenAIBackgroundTask_Finished, ThreadId: " + e.ThreadId, false);
                SDOpenAI.OpenAIBackgroundTask newTask = null;

                // Scanning from the end picks the most recently added task when several share a
                // thread id. The finished task is taken out of the list, so the list does not
                // grow with every request.
                lock (lstOpenAIBackgroundTask)
                {
                    for (int i = lstOpenAIBackgroundTask.Count - 1; i >= 0; i--)
                    {
                        if (lstOpenAIBackgroundTask[i].ThreadId == e.ThreadId)
                        {
                            newTask = lstOpenAIBackgroundTask[i];
                            lstOpenAIBackgroundTask.RemoveAt(i);
                            break;
                        }
                    }
                }

                if (newTask != null)
                {
                    // The context object is converted to text so that the switch can compare it
                    // with string cases.
                    string sContext = ZallaFen.DataHandler.CString(newTask.CurrentContext);
                    LogEvent("Task found: " + newTask.Answer + " - Context: " + sContext, false);

                    switch (sContext)
                    {
                        case "CodeCompletion":
                            
                            Form frmExists = AddInHelpers.GetOpenForm("frmCodeCompletion");
                            if (frmExists != null)
                            {
                                Forms.frmCodeCompletion frmCodeCompletion = (Forms.frmCodeCompletion)frmExists;
                                if (string.IsNullOrEmpty(newTask.Answer) == false)
                                {
                                    AddInHelpers.AssigneCodeToCompletionForm(frmCodeCompletion, newTask, this);
                                }
                                else
                                {
                                    // OpenAI did not produce an Answer
                                    frmCodeCompletion.SetProgressbarVisible(false);
                                    // Without an answer, the last error recorded by the task's
                                    // client is shown, if there is one.
                                    if (newTask.Client.Errors.Count > 0)
                                    {
                                        MessageBox.Show(newTask.Client.Errors[newTask.Client.Errors.Count - 1]);
                                    }
                                }
                                
                                // Runs whether or not an answer arrived, so the form's switch
                                // button is updated in both cases.
                                frmCodeCompletion.SetSwitchCodeButtonVisible();


                            }
                            break;
                    }

                }
            }
            catch (Exception ex)
            {
                LogEvent("Error on OpenAIBackgroundTask_Finished: " + ZallaFen.ExHandlerFunctions.ExMessage(ex, true));
            }


        }


        /// <summary>
        /// Returns the text stored under sMessageId in the language file, or sDefaultText when the
        /// id is empty, no language file is loaded, the key is missing or its value is empty. For
        /// example, a missing key "frmSettings_btnOK" returns the default unchanged. Exceptions are
        /// shown to the user and the default is returned.
        /// </summary>
        public string Translate(string sMessageId, string sDefaultText)
        {
            string sInitValue = sDefaultText;

            try
            {
                if (string.IsNullOrEmpty(sMessageId) == false)
                {
                    // Loads the file only on the first call after the field is null. If the file
                    // does not exist, the field stays null and every later call checks the file
                    // again.
                    if (_languageFileHandler == null & string.IsNullOrEmpty(LanguageFile) == false)
                    {
                        if (File.Exists(LanguageFile)==true)
                        {
                            LogEvent("Initialize language: " + LanguageFile);

                            _languageFileHandler = new ZallaFen.IniFileHandler();
                            _languageFileHandler.Read(LanguageFile, ZallaFen.IniFileHandler.enuExHandling.No);
                        }
                       
                    }

                    if (_languageFileHandler != null)
                    {
                        string sResult = ZallaFen.DataHandler.CString(_languageFileHandler.GetValue(sMessageId, ""));

                        if (string.IsNullOrEmpty(sResult) == false)
                        {
                            sInitValue = sResult;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                ShowError(ex);
            }


            return sInitValue;
        }


        /// <summary>
        /// The message id is the name of the control's form, an underscore and the control name,
        /// for example frmSettings_btnSave. The current Text is the default, and Text is only
        /// assigned when the lookup gives something different.
        /// </summary>
        public void Translate(Control ctlX)
        {
            string sControlText = ctlX.Text;
            string sFormName = ctlX.FindForm().Name;
            string sControlName = ctlX.Name;
            string sMessageId = sFormName + "_" + sControlName;


            string sResult = Translate(sMessageId, sControlText);

            if (sResult != sControlText)
            {
                ctlX.Text = sResult;
            }
        }

        /// <summary>
        /// Same lookup, but the caller supplies the form name instead of having it found from the
        /// control.
        /// </summary>
        public void Translate(Control ctlX, string sFormName)
        {
            string sControlText = ctlX.Text;
            string sControlName = ctlX.Name;
            string sMessageId = sFormName + "_" + sControlName;


            string sResult = Translate(sMessageId, sControlText);

            if (sResult != sControlText)
            {
                ctlX.Text = sResult;
            }
        }
        #endregion Public Methods

        #region VBE Methods

        /// <summary>
        /// Rebuilds the GUI when the Outlook session exists but the bar named AddInBarName is
        /// missing; when the bar is found, nothing is done.
        /// </summary>
        public void CheckVBEGui()
        {

            try
            {
                LogEvent("Checking VBE GUI...");

                if (_clsOutlookAppplication.Session != null &&
                    ZallaFen.NetOfficeHelpers.BarExists(this, AddInBarName)==false )
                {
                    LogEvent("Reloading VBE GUI...");
                    SetupGui();
                }
            }

            catch (Exception ex)
            {
                StoreLastError(ex, "CheckVBEGui",LogFileHandler);
            }
        }

        /// <summary>
        /// Existing hooks are stopped first, so at most one hook object is active. The static
        /// status events are subscribed after HookAllEvents succeeds; a failure before that is
        /// logged and leaves the handlers unattached.
        /// </summary>
        public void StartVBEServices()
        {
            try
            {
                if (_vbServices != null)
                {
                    StopVBEServices();
                }

                _vbServices = new VBEditor.Events.VbeNativeServices(this);
               
                LogEvent("Sarting VBE Hooks...");
                _vbServices.HookAllEvents();

                VBEditor.Events.VbeNativeServices.VBEWindowStatusChanged += VbeNativeServices_OnVBEWindowStatusChanged;
                VBEditor.Events.VbeNativeServices.VBEModuleStatusChanged += VbeNativeServices_VBEModuleStatusChanged;

                
            }
            catch (Exception ex)
            {
                StoreLastError(ex, "StartVBEServices", LogFileHandler);
            }
        }

        /// <summary>
        /// Unhooks and drops the hook object, then detaches both static handlers, so a later
        /// StartVBEServices adds each handler only once.
        /// </summary>
        public void StopVBEServices()
        {
            try
            {
                LogEvent("Stopping VBE Hooks...", false);
                if (_vbServices != null)
                {
                    _vbServices.UnhookAll();
                }

                _vbServices = null;
                // The events are static, so a handler left attached would keep this instance
                // reachable and could fire after the hooks are gone.
                VBEditor.Events.VbeNativeServices.VBEWindowStatusChanged -= VbeNativeServices_OnVBEWindowStatusChanged;
                VBEditor.Events.VbeNativeServices.VBEModuleStatusChanged -= VbeNativeServices_VBEModuleStatusChanged;

            }
            catch (Exception ex)
            {
                StoreLastError(ex, "StopVBEServices", LogFileHandler);
            }
        }

        /// <summary>
        /// Sends the add-in name, version, license company, license key and the host name with its
        /// version to AzureDB.WriteLogInformation. The application text stays empty when no Outlook
        /// application is set.
        /// </summary>
        public void WriteAzureLogInfos()
        {
            try
            {
                string sApplicationType = "";

                if (OutlookApplication != null)
                {
                    sApplicationType = OutlookApplication.Name + " " + OutlookApplication.Version;
                }

                AzureDB.WriteLogInformation(_AddInName,
                                            AddInVersion.ToString(),
                                            LicenseCompanyName,
                                            LicenseKey,
                                            "",
                                            sApplicationType);
            }
            catch (Exception ex)
            {
                StoreLastError(ex, "WriteLogInfos", LogFileHandler);
            }
        }

   
        /// <summary>
        /// Only runs while the Outlook session exists. The hotkey list is refilled after the GUI is
        /// built, so it reflects the current shortcut settings.
        /// </summary>
        public void SetupGui()
        {
            try
            {
                if (_clsOutlookAppplication.Session != null)
                {
                    SetupGuiInternal();
                    RefillHotKeyList();
                    // The HotKeyPressed event is static. The handler is removed before it is added,
                    // so when SetupGui runs again because the bar is missing, each hotkey is still
                    // handled once.
                    ZallaFen.HotKeyManager.HotKeyPressed -= HotKeyManager_OnHotKeyPressed;
                    ZallaFen.HotKeyManager.HotKeyPressed += HotKeyManager_OnHotKeyPressed;
                }

            }
            catch (Exception ex)
            {
                StoreLastError(ex, "SetupGui",LogFileHandler);
            }


        }

        /// <summary>
        /// Creates a VBE tool window that hosts the given user control through the control-host
        /// ProgId, and makes it visible. Errors are logged and no window is returned.
        /// </summary>
        private void SetupToolWindow(string caption, string toolWindowGuid, UserControl toolWindowControl)
        {
            try
            {
                if (_clsOutlookAppplication != null)
                {
                    LogEvent("Setup VBE SetupToolWindow", false);

                    // The guard checks the Outlook application, but the call also needs VBE and
                    // the add-in instance to be set.
                    NetOffice.VBIDEApi.Window toolWindow = VBE.Windows.CreateToolWindow(_AddInInst, LorbeLia._progIdControlHost, caption, toolWindowGuid, toolWindowControl);

                    toolWindow.Visible = true;



                    LogEvent("Setup VBE SetupToolWindow - End", true);
                }
            }

            catch (Exception ex)
            {
                StoreLastError(ex, "SetupToolWindow", LogFileHandler);
            }
        }

        /// <summary>
        /// Dispatches on the button's Tag. Toolbar and context-menu tags for the same action share
        /// one branch, so a new button only needs a tag that is listed here. Any exception is
        /// logged together with the tag.
        /// </summary>
        private void _barBtn_ClickEvent(NetOffice.OfficeApi.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            try
            {
                ZallaFen.VBE.VBECodePosition cursorPosition = null;
                ZallaFen.VBE.VBECodeSelection codeSelection = null;
                string sCode = "";

                LogEvent("Button Click: " + Ctrl.Tag);

                switch (Ctrl.Tag)
                {
                    case "VBE_BarButton_Explain_Code":
                    case "VBE_BarButton_SDOpenAI_Chat":
                    case "VBE_ContextMenu_BarButton_Explain_Code":

                        // First tries the code around the current selection. When that gives no
                        // code, it tries the procedure at the cursor position.
                        codeSelection = ZallaFen.NetOfficeHelpers.GetCode_Context(this);

                        if (codeSelection != null)
                        {
                            sCode = codeSelection.Code.Trim();
                        }

                        if (string.IsNullOrEmpty(sCode) == true)
                        {
                            // Wenn die Position innerhalb einer Klasse aber nicht innerhalb einer Methode steht
                            cursorPosition = ZallaFen.NetOfficeHelpers.GetCode_Position(this);

                            if (cursorPosition != null)
                            {
                                codeSelection = ZallaFen.NetOfficeHelpers.GetCode_Context(this, cursorPosition, true);
                            }

                            if (codeSelection != null)
                            {
                                sCode = codeSelection.Code.Trim();
                            }
                        }

                        // Explain opens only when code was found. Chat opens even with empty code,
                        // as a blank conversation.
                        if (Ctrl.Tag == "VBE_BarButton_Explain_Code" || Ctrl.Tag == "VBE_ContextMenu_BarButton_Explain_Code")
                        {
                            if (string.IsNullOrEmpty(sCode) == false)
                            {
                                AddInHelpers.ShowForm("frmOpenAI_Explain_Code", this, sCode);
                            }
                        }
                        else
                        {
                            AddInHelpers.ShowForm("frmOpenAI", this, sCode);
                        }
                        break;

                    case "VBE_BarButton_Complete_Code":
                    case "VBE_ContextMenu_BarButton_Complete_Code":
                        AddInHelpers.StartOpenAIBackgroundProcess(this);
                        break;

                    case "VBE_BarButton_Optimize_Code":
                    case "VBE_ContextMenu_BarButton_Optimize_Code":
                        AddInHelpers.StartOpenAIOptimizeBackgroundProcess(this);
                        break;

                    case "VBE_BarButton_VBAModule_Inspector":
                        // Inspects the module in the active code pane and does nothing when no
                        // pane is active.
                        if (VBE.ActiveCodePane != null)
                        {
                            ZallaFen.VBE.VBECodeModule cmCls = new ZallaFen.VBE.VBECodeModule(OutlookApplication, VBE.ActiveCodePane.CodeModule.Name);
                            AddInHelpers.ShowForm("frmObjectProperties", this, cmCls);
                        }
                        break;

                    case "VBE_BarButton_Open_CodeWindow":
                        AddInHelpers.ShowForm("frmCodeCompletion", this, "NoProgressBar");
                        break;

                    case "VBE_BarButton_SDOpenAI_Settings":
                        AddInHelpers.ShowForm("frmSettings", this);
                        break;

                    case "VBE_BarButton_Import_VBA_Classes":
                        // The import requires a license. The message is translated only when a
                        // language file is set, and the untranslated text is German.
                        if (IsLicensed == true)
                        {
                            List<ZallaFen.ParamString> lstCodeFiles = new List<ZallaFen.ParamString>();
                            string sDisclaimer = LorbeLia.ReadTextFileFromRessource(LorbeLia._DisclaimerFileName);

                            // Each entry uses the ParamString form FileName=...|Code=.... Only the
                            // second and third resource files get the disclaimer added before
                            // import.
                            lstCodeFiles.Add(new ZallaFen.ParamString("FileName=" + LorbeLia._openAIVBAFileName1 + "|Code=" + LorbeLia.ReadTextFileFromRessource(LorbeLia._openAIVBAFileName1)));
                            lstCodeFiles.Add(new ZallaFen.ParamString("FileName=" + LorbeLia._openAIVBAFileName2 + "|Code=" + AddInHelpers.AddDisclaimerInformation(sDisclaimer, LorbeLia.ReadTextFileFromRessource(LorbeLia._openAIVBAFileName2), this)));
                            lstCodeFiles.Add(new ZallaFen.ParamString("FileName=" + LorbeLia._openAIVBAFileName3 + "|Code=" + AddInHelpers.AddDisclaimerInformation(sDisclaimer, LorbeLia.ReadTextFileFromRessource(LorbeLia._openAIVBAFileName3), this)));

                            AddInHelpers.ImportVBAClasses(this, lstCodeFiles);
                        }
                        else if (string.IsNullOrEmpty(LanguageFile) == false)
                        {
                            MessageBox.Show(Translate("Message_NotLicensed", "Please first enter your license in the settings"), AddInName);
                        }
                        else
                        {
                            MessageBox.Show("Bitte hinterlegen Sie zuerst ihre Lizenz in den Einstellungen", AddInName);
                        }
                        break;

                    default:
                        // A tag with no matching case shows the button caption, so a missing case
                        // is easy to spot.
                        MessageBox.Show("Unknown function: " + Ctrl.Caption);
                        break;
                }
            }
            catch (Exception ex)
            {
                StoreLastError(ex, "barBtn_ClickEvent: " + Ctrl.Tag, LogFileHandler);
            }
        }

        
        /// <summary>
        /// Passes the fixed registry key and ProgId, so static code can record errors without an
        /// instance.
        /// </summary>
        private static void StoreLastError(Exception throwedException, string Function, StreamWriter logFileHandler = null)
        {
            AddInHelpers.StoreLastError(throwedException, LorbeLia._addinRegistryKey, LorbeLia._progId, Function, logFileHandler);
        }

        #region Events

        /// <summary>
        /// Event for catching Hotkeys. 
        /// </summary>
         internal void HotKeyManager_OnHotKeyPressed( object sender, ZallaFen.HotKeyEventArgs e)
        {
            try
            {
        
                // Hotkeys are compared through their ToString forms after parsing each shortcut
                // setting again, so a changed setting applies at the next key press. The checks
                // run in a fixed order and the first match returns. If complete and optimize share
                // a shortcut, only completion runs.
                ZallaFen.HotKey myHotKey = new ZallaFen.HotKey(e.Key, e.Modifiers);
 
                LogEvent("HotKeyManager_OnHotKeyPressed, Key: " + myHotKey.ToString(), false);

                ZallaFen.HotKey definedHotKey;

                if (string.IsNullOrEmpty(Shortcut_CompleteCode) == false)
                {
                    definedHotKey = ZallaFen.HotKey.Parse(Shortcut_CompleteCode);
                    if (myHotKey.ToString() == definedHotKey.ToString())
                    {
                        AddInHelpers.StartOpenAIBackgroundProcess(this);
                        return;
                    }
                }

                if (string.IsNullOrEmpty(Shortcut_OptimizeCode) == false)
                {
                    definedHotKey = ZallaFen.HotKey.Parse(Shortcut_OptimizeCode);
                    if (myHotKey.ToString() == definedHotKey.ToString())
                    {
                        AddInHelpers.StartOpenAIOptimizeBackgroundProcess(this);
                        return;
                    }
                }

                if (string.IsNullOrEmpty(Shortcut_CopyCode) == false)
                {
                    definedHotKey = ZallaFen.HotKey.Parse(Shortcut_CopyCode);
                    if (myHotKey.ToString() == definedHotKey.ToString())
                    {
                        
                        // Copy and paste act only on an open completion form, and the key is still
                        // treated as handled when the form is closed.
                        Form frmExists = AddInHelpers.GetOpenForm("frmCodeCompletion");
                        if (frmExists != null)
                        {
                            Forms.frmCodeCompletion frmCodeCompletion = (Forms.frmCodeCompletion)frmExists;

                            frmCodeCompletion.CopyCode();
                        }
                        return;
                    }
                }

                if (string.IsNullOrEmpty(Shortcut_ExplainCode) == false)
                {
                    definedHotKey = ZallaFen.HotKey.Parse(Shortcut_ExplainCode);
                    if (myHotKey.ToString() == definedHotKey.ToString())
                    {

                        string sCode = "";
                        // Uses the same lookup as the toolbar button: the selection first, then
                        // the procedure at the cursor. With no code found, nothing opens.
                        ZallaFen.VBE.VBECodeSelection codeSelection = ZallaFen.NetOfficeHelpers.GetCode_Context(this);

                        if (codeSelection != null)
                        {
                            sCode = codeSelection.Code.Trim();
                        }

                        if (string.IsNullOrEmpty(sCode) == true)
                        {
                            // Wenn die Position innerhalb einer Klasse aber nicht innerhalb einer Methode steht
                            ZallaFen.VBE.VBECodePosition cursorPosition = ZallaFen.NetOfficeHelpers.GetCode_Position(this);

                            if (cursorPosition != null)
                            {
                                codeSelection = ZallaFen.NetOfficeHelpers.GetCode_Context(this, cursorPosition, true);
                            }

                            if (codeSelection != null)
                            {
                                sCode = codeSelection.Code.Trim();
                            }

                        }

                        if (string.IsNullOrEmpty(sCode) == false)
                        {
                            AddInHelpers.ShowForm("frmOpenAI_Explain_Code", this, sCode);
                        }
                        
                        return;
                    }
                }

                if (string.IsNullOrEmpty(Shortcut_OpenAIChat) == false)
                {
                    definedHotKey = ZallaFen.HotKey.Parse(Shortcut_OpenAIChat);
                    if (myHotKey.ToString() == definedHotKey.ToString())
                    {
                        AddInHelpers.ShowForm("frmOpenAI", this);
                        return;
                    }
                }

                if (string.IsNullOrEmpty(Shortcut_OpenCodeWindow) == false)
                {
                    definedHotKey = ZallaFen.HotKey.Parse(Shortcut_OpenCodeWindow);
                    if (myHotKey.ToString() == definedHotKey.ToString())
                    {
                        AddInHelpers.ShowForm("frmCodeCompletion", this, "NoProgressBar");
                        return;
                    }
                }

                if (string.IsNullOrEmpty(Shortcut_PasteCode) == false)
                {
                    definedHotKey = ZallaFen.HotKey.Parse(Shortcut_PasteCode);
                    if (myHotKey.ToString() == definedHotKey.ToString())
                    {
                
                        Form frmExists = AddInHelpers.GetOpenForm("frmCodeCompletion");
                        if (frmExists != null)
                        {
                            Forms.frmCodeCompletion frmCodeCompletion = (Forms.frmCodeCompletion)frmExists;

                            AddInHelpers.ReplaceCode(frmCodeCompletion, this);
                        }
                        return;
                    }
                }

            }
            catch (Exception ex)
            {
                LogEvent("Error on HotKeyManager_OnHotKeyPressed: " + ZallaFen.ExHandlerFunctions.ExMessage(ex,true));
            }

        }

         /// <summary>
         /// called when the window is opened or when the active window changes
         /// </summary>
         internal void VbeNativeServices_OnVBEWindowStatusChanged(object sender, VBEditor.Events.VBEWindowStatusEventArgs e)
         {
             try
             {
                 // Acts only on a change of activity. Hotkeys are global, so they are registered
                 // while the editor is active and unregistered when it is not. The environment is
                 // loaded lazily and the toolbar is checked on each change.
                 if (_isVBEActive != e.IsActive)
                 {
                     if (e.IsActive == true)
                     {
                         AddInHelpers.RegisterAllHotkeys(this);
                         LogEvent("RegisterAllHotkeys");
                     }
                     else
                     {
                         AddInHelpers.UnRegisterAllHotkeys(this, true);
                         LogEvent("UnRegisterAllHotkeys");
                     }

                     _isVBEActive = e.IsActive;

                     if (_vbeEnvironment == null)
                     {
                         LoadVBEEnvironment();
                     }

                     CheckVBEGui();
                 }

             }
             catch (Exception ex)
             {
                 LogEvent("Error on VbeNativeServices_OnVBEWindowStatusChanged: " + ZallaFen.ExHandlerFunctions.ExMessage(ex,true));
             }


         }
 
         /// <summary>
         /// called when a module is being saved, you can use this to refresh the environment when there is a change
         /// </summary>
         internal void VbeNativeServices_VBEModuleStatusChanged(object sender, VBEditor.Events.VBEModuleStatusEventArgs e)
         {
             try
             {
                     // Only a loaded environment is updated; saves before the first load are
                     // ignored, because the full load will read those modules anyway.
                     if (_vbeEnvironment != null)
                     {
                         // The handler is removed before it is added, so each reload raises the
                         // log entry once, however many modules were saved before.
                         _vbeEnvironment.ReloadSingleModuleTask_Finished -= ReloadSingleModuleTask_Finished;
                         _vbeEnvironment.ReloadSingleModuleTask_Finished += ReloadSingleModuleTask_Finished;
                         _vbeEnvironment.ReloadSingleModule(e.ModuleName);
                        
                     }
             }
             catch (Exception ex)
             {
                 LogEvent("Error on VbeNativeServices_VBEModuleStatusChanged: " + ZallaFen.ExHandlerFunctions.ExMessage(ex,true));
             }
         }

         /// <summary>
         /// Clears the list and adds one parsed entry for each non-empty shortcut. If one string
         /// fails to parse, the catch logs it and the list keeps only the entries added before it.
         /// </summary>
         public void RefillHotKeyList()
         {
             try
             {
                 _lstHotKeys.Clear();
                 ZallaFen.HotKey definedHotKey = null;

                 if (string.IsNullOrEmpty(Shortcut_CompleteCode) == false)
                 {
                     definedHotKey = ZallaFen.HotKey.Parse(Shortcut_CompleteCode);
                     definedHotKey.ButtonTag = "VBE_BarButton_Complete_Code";
                     _lstHotKeys.Add(definedHotKey);
                 }

                 if (string.IsNullOrEmpty(Shortcut_OptimizeCode) == false)
                 {
                     definedHotKey = ZallaFen.HotKey.Parse(Shortcut_OptimizeCode);
                     definedHotKey.ButtonTag = "VBE_BarButton_Optimize_Code";
                     _lstHotKeys.Add(definedHotKey);
                 }

                 if (string.IsNullOrEmpty(Shortcut_ExplainCode) == false)
                 {
                     definedHotKey = ZallaFen.HotKey.Parse(Shortcut_ExplainCode);
                     definedHotKey.ButtonTag = "VBE_BarButton_Explain_Code";
                     _lstHotKeys.Add(definedHotKey);
                 }

                 if (string.IsNullOrEmpty(Shortcut_OpenAIChat) == false)
                 {
                     definedHotKey = ZallaFen.HotKey.Parse(Shortcut_OpenAIChat);
                     definedHotKey.ButtonTag = "VBE_BarButton_SDOpenAI_Chat";
                     _lstHotKeys.Add(definedHotKey);
                 }

                 if (string.IsNullOrEmpty(Shortcut_OpenCodeWindow) == false)
                 {
                     definedHotKey = ZallaFen.HotKey.Parse(Shortcut_OpenCodeWindow);
                     definedHotKey.ButtonTag = "VBE_BarButton_Open_CodeWindow";
                     _lstHotKeys.Add(definedHotKey);
                 }

                 // Copy and paste entries get no ButtonTag, because they have no toolbar button.
                 if (string.IsNullOrEmpty(Shortcut_CopyCode) == false)
                 {
                     definedHotKey = ZallaFen.HotKey.Parse(Shortcut_CopyCode);
                     _lstHotKeys.Add(definedHotKey);
                 }



                 if (string.IsNullOrEmpty(Shortcut_PasteCode) == false)
                 {
                     definedHotKey = ZallaFen.HotKey.Parse(Shortcut_PasteCode);
                     _lstHotKeys.Add(definedHotKey);
                 }
             }
             catch (Exception ex)
             {
                 LogEvent("Error on RefillHotKeyList: " + ZallaFen.ExHandlerFunctions.ExMessage(ex, true));
             }
         }

        #endregion Events

         /// <summary>
         /// Attached by LoadVBEEnvironment; it only logs that the full reload has ended.
         /// </summary>
         public void ReloadVBEEnvironmentTask_Finished(object sender, EventArgs e)
         {
             try
             {
                 LogEvent("Reload VBE Environment Finished");
             }
             catch (Exception ex)
             {
                 AddInHelpers.StoreLastError(ex, this, "ReloadVBEEnvironmentTask_Finished");
             }
         }

        private void ReloadSingleModuleTask_Finished(object sender, EventArgs e)
        {
            try
            {
                // The sender is cast to the environment so that the log entry can name the module
                // that was loaded last.
                ZallaFen.VBE.VBEEnvironment environment = (ZallaFen.VBE.VBEEnvironment)sender;

                LogEvent("Reload VBE Single Module Finished: " + environment.LastLoadedModule);
            }
            catch (Exception ex)
            {
                AddInHelpers.StoreLastError(ex, this, "ReloadSingleModuleTask_Finished");
            }
        }

        /// <summary>
        /// Wraps the host process's main window handle in a NativeWindow so that the dialog is
        /// owned by the host window rather than opening without an owner.
        /// </summary>
        public static DialogResult ShowDialog(Form dialog)
        {
            NativeWindow ownerWindow = new NativeWindow();
            ownerWindow.AssignHandle(Process.GetCurrentProcess().MainWindowHandle);

            DialogResult dialogResult = dialog.ShowDialog(ownerWindow);

            // The handle is released after the dialog closes, so the wrapper does not keep the
            // host window attached.
            ownerWindow.ReleaseHandle();
            return dialogResult;
        }

        /// <summary>
        /// CodeBase is a file URI of the place the assembly was loaded from. LocalPath turns it
        /// into a file-system path, and its directory becomes the add-in folder.
        /// </summary>
        public static string GetAddInPath()
        {
            string sAddInPath = "";

            Assembly addInAssembly = Assembly.GetExecutingAssembly();
            Uri codeBaseUri = new Uri(addInAssembly.CodeBase);

            sAddInPath = Path.GetDirectoryName(codeBaseUri.LocalPath);
            return sAddInPath;
        }

        #endregion VBE Methods

    }
}

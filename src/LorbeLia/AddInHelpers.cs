/*
 * Static helpers connect an Office add-in's settings object to its forms, the VBA editor, Word
 * selections and a chat-completion service. Almost every method takes the shared Setting instance.
 * From it they read the license state, the API key, the language file, the VBE environment and the
 * logging and error sinks. When LanguageFile is empty, user-facing strings use built-in German
 * text; otherwise they go through Translate with an English fallback. Work coming from background
 * threads is marshalled onto the UI thread of the code-completion form before it touches controls.
 * Errors are reported through settings.ShowError, or written quietly to a log and the registry by
 * StoreLastError.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using NetOffice.OutlookApi;
using ZallaFen;
using LorbeLia.Forms;
using NetOffice;
using NetOffice.VBIDEApi;
using NetOffice.OfficeApi;
using Microsoft.Win32;
using System.IO;
using NetOffice.WordApi;
using NetOffice.OfficeApi.Enums;
using System.Data.SqlClient;
using ScintillaNET;
using System.Drawing;
using ZallaFen.VBE;
using SDOpenAI;
using Newtonsoft.Json;
using SDImages;
using SDBase;

namespace LorbeLia
{
    /// <summary>
    /// Holds no state of its own; every member is static, and all shared state lives in the Setting
    /// instance passed in.
    /// </summary>
    public class AddInHelpers
    {

        /// <summary>
        /// Returns the first message placed in the chat window as the assistant's answer, so the
        /// conversation opens with a persona. An empty LanguageFile selects the built-in German
        /// text; otherwise the "VBABasePrompt" key is translated, with the English sentence as the
        /// fallback.
        /// </summary>
        public static string VBABasePrompt(Setting settings)
        {
            string prompt = "";
            if (string.IsNullOrEmpty(settings.LanguageFile))
            {
                prompt = "Du bist ein sehr freundlicher KI Assistent und versuchst auch komplexe Zusammenhänge in einer leicht verständlichen Sprache zu erläutern. Aktuell bist du in einer MS Outlook Anwendung.";
            }
            else
            {
                prompt = settings.Translate("VBABasePrompt", "You are a very friendly AI assistent and you allways try to explain even complex tasks as simple as possible. Currently you are in a MS Outlook aplication.");
            }
            return prompt;
        }

        /// <summary>
        /// Opens a form chosen by formName, with context carrying an optional argument whose
        /// meaning depends on the form. A name that matches no case does nothing. Any exception
        /// while building or showing a form goes to settings.ShowError instead of reaching the
        /// caller.
        /// </summary>
        public static void ShowForm(string formName, Setting settings, object context = null)
        {

            try
            {
                // The window icon is built once from the settings' image list and reused by each
                // form below that sets an icon.
                System.Drawing.Icon AddInIcon = SDBase.GraphicsHelper.GetIconFromImage(SDImages.ImageLoader.GetImageFromList(settings.ImageList16, 133));
                switch (formName)
                {
                    case "frmSettings":
                        {
                            frmSettings frmX = new frmSettings(settings);
                            frmX.LookAndFeel.SetSkinStyle(settings.SkinName);
                            frmX.StartPosition = FormStartPosition.CenterScreen;
                            frmX.Icon = AddInIcon;
                            frmX.Show();
                            break;
                        }
                    // Both chat variants share the same setup. "frmOpenAI" puts context into the
                    // prompt box for the user to edit. "frmOpenAI_Explain_Code" sends context at
                    // once, wrapped in an explanation request.
                    case "frmOpenAI":
                    case "frmOpenAI_Explain_Code":
                        {

                            // Both a non-empty API key and a license are required. If both are
                            // missing, only the license message appears, because the else branch
                            // checks the license first.
                            if (!string.IsNullOrEmpty(settings.OpenAIApiKey) && settings.IsLicensed)
                            {
                                SDOpenAI.frmOpenAI frmX = new SDOpenAI.frmOpenAI(settings);
                                frmX.Icon = AddInIcon;
                                frmX.OpenAI_APIKey = settings.OpenAIApiKey;
                                frmX.OpenAI_ApiOrganisation = settings.OpenAIOrganisation;
                                frmX.StreamResults = false;
                                frmX.Client.MaxTokens = 2500;
                                // Seeds the conversation with the persona text as an assistant
                                // answer before any user prompt is added.
                                frmX.Client.InsertAnswer(VBABasePrompt(settings));
                                if (context != null)
                                {
                                    if (formName == "frmOpenAI")
                                    {
                                        frmX.Client.InsertPrompt(ZallaFen.DataHandler.CString(context));
                                    }

                                }

                                // The size follows the working area of the screen under the mouse,
                                // not the primary screen. For example, a 1920x1040 working area
                                // gives a 480x520 window.
                                System.Drawing.Rectangle rectWorkingArea = Screen.FromPoint(Cursor.Position).WorkingArea;
                                frmX.Width = rectWorkingArea.Width / 4;
                                frmX.Height = rectWorkingArea.Height / 2;
                                frmX.StartPosition = FormStartPosition.CenterScreen;
                                frmX.Show();

                                // Runs after Show so the request starts in a visible window. For
                                // the German default, context "Sub A()" becomes "Erkläre mir den
                                // folgenden Code: ", a newline, "```vba", a newline, "Sub A()```".
                                if (formName == "frmOpenAI_Explain_Code")
                                {
                                    string _prompt = "Erkläre mir den folgenden Code";
                                    if  (!string.IsNullOrEmpty(settings.LanguageFile))
                                    {
                                        _prompt = settings.Translate("OpenAI_Prompt_explain", "explain the given code");
                                    }
                                    _prompt = _prompt + ": " + System.Environment.NewLine + "```vba" + System.Environment.NewLine + ZallaFen.DataHandler.CString(context) + "```";
                                    frmX.StartProcessWithPrompt(_prompt);
                                }
                            }
                            else
                            {
                                if (!settings.IsLicensed)
                                {
                                    if (string.IsNullOrEmpty(settings.LanguageFile))
                                    {
                                        MessageBox.Show("Bitte hinterlegen Sie zuerst ihre Lizenz in den Einstellungen", settings.AddInName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                                    }
                                    else
                                    {
                                        MessageBox.Show(settings.Translate("Message_NotLicensed", "Please first enter your license in the settings"), settings.AddInName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                                    }                                    
                                }
                                else
                                {
                                    if (string.IsNullOrEmpty(settings.OpenAIApiKey))
                                    {
                                        if (string.IsNullOrEmpty(settings.LanguageFile))
                                        {
                                            MessageBox.Show("Bitte hinterlegen Sie zuerst ihren OpenAI Api Key in den Einstellungen", settings.AddInName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                                        }
                                        else
                                        {
                                            MessageBox.Show(settings.Translate("Message_NoOpenAIApiKey", "Please first enter your OpenAI Api Key in the settings"), settings.AddInName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                                        }
                                        
                                    }
                                }
                            }                            
                            break;
                        }
                    
                    case "frmObjectProperties":
                        {
                            // Without a license, a message is shown. With a license but a null
                            // context, nothing happens at all.
                            if (settings.IsLicensed)
                            {
                                if (context != null)
                                {
                                    frmObjectProperties frmX = new frmObjectProperties(settings, context);
                                    frmX.StartPosition = FormStartPosition.CenterScreen;
                                    // TopMost keeps the property window above the host application
                                    // while the user works in it.
                                    frmX.TopMost = true;
                                    frmX.Icon = AddInIcon;
                                    frmX.Show();
                                }
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(settings.LanguageFile))
                                {
                                    MessageBox.Show("Bitte hinterlegen Sie zuerst ihre Lizenz in den Einstellungen", settings.AddInName);
                                }
                                else
                                {
                                    MessageBox.Show(settings.Translate("Message_NotLicensed", "Please first enter your license in the settings"), settings.AddInName);
                                }                              
                            }
                            break;
                        }
                    case "frmProgramInfo":
                        {
                            frmProgramInfo frmX = new frmProgramInfo(settings);
                            frmX.StartPosition = FormStartPosition.CenterScreen;
                            frmX.Icon = AddInIcon;
                            frmX.Show();
                            break;
                        }
                    case "frmLanguageFile":
                        {
                            // context is converted to a string with DataHandler.CString and passed
                            // as the form's second argument.
                            frmLanguageFile frmX = new frmLanguageFile(settings, DataHandler.CString(context));
                            frmX.Icon = AddInIcon;
                            frmX.Show();
                            break;
                        }
                    // The code-completion window is kept single: an open form whose Name is
                    // "frmCodeCompletion" is brought to the front and reused. The context string
                    // "NoProgressBar" is the only value that hides the progress bar; null or any
                    // other value shows it.
                    case "frmCodeCompletion":
                        {
                            bool bShowProgressBar = true;
                            if (context != null)
                            {
                                if (ZallaFen.DataHandler.CString(context) == "NoProgressBar")
                                {
                                    bShowProgressBar = false;
                                }
                            }
                            
                            frmCodeCompletion frmX = null;
                            
                            Form frm = GetOpenForm("frmCodeCompletion");
                            if (frm == null)
                            {
                                settings.LogEvent("Creating new form ...", false);
                                frmX = new frmCodeCompletion(settings);
                                frmX.StartPosition = FormStartPosition.CenterScreen;
                                frmX.Show();
                            }
                            else
                            {
                                settings.LogEvent("Loading present form ...", false);
                                frmX = (frmCodeCompletion)frm;
                                ZallaFen.RoutinesWin32.Window.Activate(frmX.Handle);
                            }
                            // Runs for both the new and the reused form, so a reused window also
                            // gets its progress-bar state reset.
                            frmX.SetProgressbarVisible(bShowProgressBar);

                            break;
                        }
                }
                    
            }
            catch (Exception ex)
            {
                settings.ShowError(ex);
            }
        }

        /// <summary>
        /// Shows a finished background task's answer in the completion form's editor. When called
        /// off the UI thread, it posts itself back through BeginInvoke and returns at once, so the
        /// text is set later. The posted call takes the else branch and has its own try/catch.
        /// </summary>
        public static void AssigneCodeToCompletionForm(frmCodeCompletion frmX, OpenAIBackgroundTask task, Setting settings)
        {
            try
            {
                if (frmX.CodeControl.InvokeRequired)
                {
                    settings.LogEvent("AssigneCodeToCompletionForm: " + task.ThreadId, true);
                    frmX.CodeControl.BeginInvoke((MethodInvoker)delegate
                    {
                        AssigneCodeToCompletionForm(frmX, task, settings);
                    });
                }
                else
                {
                    frmX.CodeControl.ReadOnly = false;
                    frmX.CodeControl.Text = task.Answer;
                    // Stores the task on the form. ReplaceCode reads CurrentTask.CurrentSelection
                    // from it to know which VBA lines to overwrite.
                    frmX.CurrentTask = task;
                    frmX.SetProgressbarVisible(false);
                }
            }
            catch (Exception ex)
            {
                settings.ShowError(ex);
            }
        }

        /// <summary>
        /// Does the same as the task overload but takes raw text. It leaves frmX.CurrentTask
        /// unchanged, so a later ReplaceCode still targets the selection of the last task assigned.
        /// </summary>
        public static void AssigneCodeToCompletionForm(frmCodeCompletion frmX, string code, Setting settings)
        {
            try
            {
                if (frmX.CodeControl.InvokeRequired)
                {
                    frmX.CodeControl.BeginInvoke((MethodInvoker)delegate
                    {
                        AssigneCodeToCompletionForm(frmX, code, settings);
                    });
                }
                else
                {
                    frmX.CodeControl.ReadOnly = false;
                    frmX.CodeControl.Text = code;
                    frmX.SetProgressbarVisible(false);
                }
            }
            catch (Exception ex)
            {
                settings.ShowError(ex);
            }
        }

        /// <summary>
        /// Writes the completion form's text back into the VBA module, replacing the lines the task
        /// was built from. It marshals to the UI thread the same way as
        /// AssigneCodeToCompletionForm. Nothing is written unless the active code pane shows the
        /// module the selection came from.
        /// </summary>
        public static void ReplaceCode(frmCodeCompletion frmX, Setting settings)
        {
            try
            {
                if (frmX.CodeControl.InvokeRequired)
                {
                    settings.LogEvent("ReplaceCode", true);
                    frmX.CodeControl.BeginInvoke((MethodInvoker)delegate
                    {
                        ReplaceCode(frmX, settings);
                    });
                }
                else
                {
                    if (!string.IsNullOrEmpty(frmX.CodeControl.Text))
                    {
                        string code = frmX.CodeControl.Text;
                        if (string.IsNullOrEmpty(code))
                        {
                            return;
                        }
                        if (frmX.CurrentTask.CurrentSelection != null)
                        {
                            if (settings.VBE.ActiveCodePane != null)
                            {
                                if (settings.VBE.ActiveCodePane.CodeModule.Name == frmX.CurrentTask.CurrentSelection.Modulename)
                                {
                                    //first remove current selection 
                                    int iStart = frmX.CurrentTask.CurrentSelection.StartLine;
                                    int iLinesToDelete = frmX.CurrentTask.CurrentSelection.EndLine - frmX.CurrentTask.CurrentSelection.StartLine + 2; //+Funktionssignatur
                                    settings.LogEvent("Replacing Code Lines " + iStart + "(" + iLinesToDelete + ")", false);
                                    settings.VBE.ActiveCodePane.CodeModule.DeleteLines(iStart, iLinesToDelete);
                                    //now insert the received code
                                    string[] lines = StringUtilities.SplitInLines(code);
                                    settings.LogEvent("Inserting new Code Lines " + iStart + "(" + lines.Length + ")", false);
                                    settings.VBE.ActiveCodePane.CodeModule.InsertLines(frmX.CurrentTask.CurrentSelection.StartLine + 1, "");
                                    settings.VBE.ActiveCodePane.CodeModule.InsertLines(frmX.CurrentTask.CurrentSelection.StartLine + 2, code +System.Environment.NewLine);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                settings.ShowError(ex);
            }
        }

        /// <summary>
        /// Reads the code around the VBA editor's cursor, using the position first and then the
        /// surrounding selection. It starts a background completion request only when that code is
        /// non-empty. The prompt comes from the "VBACodeCompletion" entry, translated when a
        /// language file is set, and the code is appended after a space.
        /// </summary>
        public static void StartOpenAIBackgroundProcess(Setting _settings)
        {

            try
            {
                string sCode = "";
                VBECodePosition position = NetOfficeHelpers.GetCode_Position(_settings);

                VBECodeSelection context = null;
                if (position != null)
                {
                     context = NetOfficeHelpers.GetCode_Context(_settings, position, true);
                }

                if (context != null)
                {
                    sCode = context.Code;
                }

                if (!string.IsNullOrEmpty(sCode))
                {
                    string sPrompt = OpenAIHelpers.Prompts["VBACodeCompletion"];

                    if (!string.IsNullOrEmpty(_settings.LanguageFile))
                    {
                        sPrompt = _settings.Translate("OpenAI_Prompt_complete", sPrompt);
                    }

                    if (!string.IsNullOrEmpty(sPrompt))
                    {
                        // The "CodeCompletion" label and the selection context travel with the
                        // background task. The selection is what ReplaceCode later uses to locate
                        // the lines to overwrite.
                        _settings.GetOpenAICompletitionTaskBackground(sPrompt + " " + sCode, "CodeCompletion", context, _settings.OpenAI_UseCodeContext, "");
                    }
                }
            }
            catch (Exception ex)
            {
                _settings.ShowError(ex);
            }
        }

        /// <summary>
        /// Matches StartOpenAIBackgroundProcess step for step but uses the "VBACodeOptimization"
        /// prompt. It sends the same "CodeCompletion" label, so both requests are handled the same
        /// way afterwards.
        /// </summary>
        public static void StartOpenAIOptimizeBackgroundProcess(Setting _settings)
        {

            try
            {
                string sCode = "";
                VBECodePosition position = NetOfficeHelpers.GetCode_Position(_settings);

                VBECodeSelection context = null;
                if (position != null)
                {
                    context = NetOfficeHelpers.GetCode_Context(_settings, position, true);
                }

                if (context != null)
                {
                    sCode = context.Code;
                }

                if (!string.IsNullOrEmpty(sCode))
                {
                    string sPrompt = OpenAIHelpers.Prompts["VBACodeOptimization"];

                    if (!string.IsNullOrEmpty(_settings.LanguageFile))
                    {
                        sPrompt = _settings.Translate("OpenAI_Prompt_optimize_code", sPrompt);
                    }

                    if (!string.IsNullOrEmpty(sPrompt))
                    {
                        _settings.GetOpenAICompletitionTaskBackground(sPrompt + " " + sCode, "CodeCompletion", context, _settings.OpenAI_UseCodeContext, "");
                    }
                }
            }
            catch (Exception ex)
            {
                _settings.ShowError(ex);
            }
        }

        /// <summary>
        /// Convenience overload that takes the code and the module name from an existing selection.
        /// </summary>
        public static string GetCode_ContextFromSelection(Setting _settings, VBECodeSelection codeSelection)
        {
            return GetCode_ContextFromSelection(_settings, codeSelection.Code, codeSelection.Modulename);
        }

        /// <summary>
        /// Builds extra context for a request by collecting the full source of procedures the given
        /// code depends on. Returns an empty string when no VBE environment is loaded. On an
        /// exception, it shows the error and returns whatever was collected before it.
        /// </summary>
        public static string GetCode_ContextFromSelection(Setting _settings, string _vbaCode, string _moduleName = "")
        {
            string sCodeContext = "";
            try
            {
                //first lets find out the selected block
                if (_settings.VBEEnvironment != null)
                {
                    if (_settings.VBEEnvironment.IsLoaded)
                    {
                        // The analyzer works from the code's own signature and variables, so that
                        // calls it finds can be told apart from local names.
                        VBECodeProcedureSignature selectedSignature = VBECodeAnalyzer.ExtractFunctionSignature(_vbaCode);
                        List<VBEParameter> variables = VBECodeAnalyzer.ExtractVariables(_vbaCode);
                        List<VBECallFunction> all_functions = VBECodeAnalyzer.ExtractFunctionCalls(_vbaCode, selectedSignature, variables);
                        string sWhere = "";
                        string sModuleName = "";
                        for (int i = 0; i < all_functions.Count; i++)
                        {
                            sModuleName = "";
                            sWhere = GetWhere_MappingTable(all_functions[i].FunctionName, _moduleName);
                            // The filter chooses which procedures are visible from _moduleName.
                            // Only the first matching row's module is used, so when several
                            // modules qualify, the table's row order decides.
                            DataRow[] result = _settings.VBEEnvironment.MappingTable.Select(sWhere);
                            if (result.Length > 0)
                            {
                                sModuleName = DataHandler.CString(result[0]["ModuleName"]);
                                VBECodeModule module = null;
                                if (_settings.VBEEnvironment.Modules.TryGetValue(sModuleName, out module))
                                {
                                    VBECodeProcedure proc = module.GetProcedure(all_functions[i].FunctionName);
                                    if (proc != null)
                                    {
                                        // Procedures are joined with single newlines, with no
                                        // leading separator. Nothing removes repeats, so a
                                        // procedure that is both called and named in a comment is
                                        // appended once for each match.
                                        if (!string.IsNullOrEmpty(sCodeContext))
                                        {
                                            sCodeContext += System.Environment.NewLine;
                                        }
                                        sCodeContext += proc.ProcCode;
                                    }
                                }
                            }
                        }

                        //also add comments / could contain hidden context 
                        List<string> allcomments = VBECodeAnalyzer.ExtractComments(_vbaCode);
                        for (int c = 0; c < allcomments.Count; c++)
                        {
                            //split in words and check if comment contains a function name
                            string[] words = allcomments[c].Split(' ');
                            for (int w = 0; w < words.Length; w++)
                            {
                                sModuleName = "";
                                string function = words[w].Replace("'", "").Replace(",", "").Replace(";", "").Replace("(", "").Replace(")", "").Trim();
                                sWhere = GetWhere_MappingTable(function, _moduleName);
                                DataRow[] result = _settings.VBEEnvironment.MappingTable.Select(sWhere);
                                if (result.Length > 0)
                                {
                                    sModuleName = DataHandler.CString(result[0]["ModuleName"]);
                                    VBECodeModule module = null;
                                    if (_settings.VBEEnvironment.Modules.TryGetValue(sModuleName, out module))
                                    {
                                        VBECodeProcedure proc = module.GetProcedure(function);
                                        if (proc != null)
                                        {
                                            if (!string.IsNullOrEmpty(sCodeContext))
                                            {
                                                sCodeContext += System.Environment.NewLine;
                                            }
                                            sCodeContext += proc.ProcCode;
                                        }
                                    }
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                _settings.ShowError(ex);
            }

            return sCodeContext;
        }

        /// <summary>
        /// Builds a DataTable.Select filter for the mapping table. With a module name, it matches a
        /// procedure of any visibility in that module, or a public one elsewhere. Without one, it
        /// matches only public procedures. For example, "Foo" with "Mod1" gives "(ProcedureName =
        /// 'Foo' AND ModuleName = 'Mod1') OR (ProcedureName = 'Foo' AND ModuleName &lt;&gt; 'Mod1'
        /// AND IsPublic = 1)".
        /// </summary>
        public static string GetWhere_MappingTable(string _procName, string _moduleName = "")
        {
            string sWhere = "";
            if (!string.IsNullOrEmpty(_moduleName))
            {
                sWhere = "(ProcedureName = '" + _procName + "' AND ModuleName = '" + _moduleName + "') OR (ProcedureName = '" + _procName + "' AND ModuleName <> '" + _moduleName + "' AND IsPublic = 1)";
            }
            else
            {
                sWhere = "(ProcedureName = '" + _procName + "' AND IsPublic = 1)";
            }
            return sWhere;
        }

        /// <summary>
        /// Releases every hotkey listed in the settings and detaches them from their command-bar
        /// buttons.
        /// </summary>
        public static void UnRegisterAllHotkeys(Setting _settings, bool logError = true)
        {
            AddInHelpers.UnRegisterAllHotkeys(_settings, _settings.HotKeyList, _settings.CommandBarButtonList, logError);
        }

        /// <summary>
        /// A HotKeyId of 0 marks a hotkey as not registered, so only registered ones are released
        /// and their button binding removed. The whole loop shares one try block, so the first
        /// failure stops the remaining hotkeys. With logError false, failures are dropped silently;
        /// otherwise they go to StoreLastError rather than to the user.
        /// </summary>
        public static void UnRegisterAllHotkeys(Setting _settings, List<HotKey> lstHotKeys, List<NetOffice.OfficeApi.CommandBarButton> lstButtons, bool logError = true)
        {
            try
            {
                for (int iX = 0; iX < lstHotKeys.Count; iX++)
                {
                    if (lstHotKeys[iX].HotKeyId != 0)
                    {
                        lstHotKeys[iX].Unregister();
                        if (!string.IsNullOrEmpty(lstHotKeys[iX].ButtonTag))
                        {
                            NetOfficeHelpers.RemoveHotKey(_settings, NetOfficeHelpers.FindButtonByTag(_settings, lstButtons, lstHotKeys[iX].ButtonTag));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (logError)
                {
                    AddInHelpers.StoreLastError(ex, _settings, "UnRegisterAllHotkeys");
                }
            }
        }

        public static void RegisterAllHotkeys(Setting _settings)
        {
            AddInHelpers.RegisterAllHotkeys(_settings, _settings.HotKeyList, _settings.CommandBarButtonList);
        }

        /// <summary>
        /// Mirrors the unregister loop: only hotkeys whose HotKeyId is 0 are registered. This makes
        /// a second call harmless for keys already registered. A hotkey with a ButtonTag is also
        /// shown on the matching command-bar button. Failures are logged through StoreLastError and
        /// also stop the loop.
        /// </summary>
        public static void RegisterAllHotkeys(Setting _settings, List<HotKey> lstHotKeys, List<NetOffice.OfficeApi.CommandBarButton> lstButtons)
        {
            try
            {
                for (int iX = 0; iX < lstHotKeys.Count; iX++)
                {
                    if (lstHotKeys[iX].HotKeyId == 0)
                    {
                        lstHotKeys[iX].Register();
                        if (!string.IsNullOrEmpty(lstHotKeys[iX].ButtonTag))
                        {
                            NetOfficeHelpers.AssignHotKey(_settings, NetOfficeHelpers.FindButtonByTag(_settings, lstButtons, lstHotKeys[iX].ButtonTag), lstHotKeys[iX]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AddInHelpers.StoreLastError(ex, _settings, "RegisterAllHotkeys");
            }
        }

        /// <summary>
        /// Scans Application.OpenForms for a form whose Name property equals sFormName. Name, not
        /// the type, decides the match.
        /// </summary>
        public static bool IsFormOpen(string sFormName)
        {
            bool existing = false;

            FormCollection allforms = System.Windows.Forms.Application.OpenForms;
            for (int x = 0; x < allforms.Count; x++)
            {
                if (allforms[x].Name == sFormName)
                {
                    existing = true;
                    break;
                }
            }
            return existing;

        }

        /// <summary>
        /// Does the same search as IsFormOpen but returns the first matching form, or null.
        /// ShowForm relies on it to keep the code-completion window single.
        /// </summary>
        public static Form GetOpenForm(string sFormName)
        {
            Form frm = null;

            FormCollection allforms = System.Windows.Forms.Application.OpenForms;
            
            for (int x= 0; x < allforms.Count; x++)
            {
                if (allforms[x].Name == sFormName)
                {
                    frm = allforms[x];
                    break;
                }
            }
            return frm;

        }

        /// <summary>
        /// Shows the add-in's input dialog modally and reads Result only after it closes, then
        /// disposes the dialog. The caption is set only when one is given, otherwise the dialog's
        /// own caption stays.
        /// </summary>
        public static string GetValueFromInputBox(string prompt, Setting _settings, string caption = "")
        {
            string value = "";
            frmInputBoxAddIn frm = new frmInputBoxAddIn(_settings);
            frm.Prompt = prompt;
            if (!string.IsNullOrEmpty(caption))
            {
                frm.Caption = caption;
            }
            frm.ShowDialog();
            value = frm.Result;
            frm.Dispose();
            return value;
        }
         
        /// <summary>
        /// Each ParamString item supplies a "FileName" and a "Code" value, imported as one module.
        /// The per-file status lines in output are shown only if an exception escapes. The
        /// exception's message is then the report so far, with the original as the inner exception.
        /// On normal completion, the report is discarded.
        /// </summary>
        public static void ImportVBAClasses(Setting _settings, List<ParamString> _lstFiles)
        {

            string output = "";
            try
            {
                for (int i = 0; i < _lstFiles.Count; i++)
                {
                    string name = DataHandler.CString(_lstFiles[i].GetValue("FileName"));
                    string code = DataHandler.CString(_lstFiles[i].GetValue("Code"));
                    if (!string.IsNullOrEmpty(output))
                    {
                        output += System.Environment.NewLine;
                    }
                    if (NetOfficeHelpers.ImportModuleFromString(_settings, name, code))
                    {
                        output += name + " successfully imported.";
                    }
                    else
                    {
                        output += name + " error on import.";
                    }
                }
            }
            catch (Exception ex)
            {
                _settings.ShowError(new Exception(output, ex));
            }
        }

        /// <summary>
        /// Rewrites the selected text of the active Word document with a completion response. The
        /// license and API key are checked first, each with an early return and a message. The
        /// prompt is the sMethod entry of OpenAIHelpers.Prompts followed directly by the trimmed
        /// selection. It is replaced by sCustomPrompt plus a space when a custom prompt is given.
        /// </summary>
        public static void DoOpenAITextAction(string sMethod, Setting _settings, string sCustomPrompt = "")
        {
            try
            {
                if (!_settings.IsLicensed)
                {
                    if (string.IsNullOrEmpty(_settings.LanguageFile))
                    {
                        MessageBox.Show("Bitte hinterlegen Sie zuerst ihre Lizenz in den Einstellungen", _settings.AddInName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                    else
                    {
                        MessageBox.Show(_settings.Translate("Message_NotLicensed", "Please first enter your license in the settings"), _settings.AddInName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                    return;
                }

                if (string.IsNullOrEmpty(_settings.OpenAIApiKey))
                {
                    if (string.IsNullOrEmpty(_settings.LanguageFile))
                    {
                        MessageBox.Show("Bitte hinterlegen Sie zuerst ihren OpenAI Api Key in den Einstellungen", _settings.AddInName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                    else
                    {
                        MessageBox.Show(_settings.Translate("Message_NoOpenAIApiKey", "Please first enter your OpenAI Api Key in the settings"), _settings.AddInName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                    return;
                }

                Document wordDocument = NetOfficeHelpers.ActiveDocument(_settings);
                if (wordDocument != null)
                {
                    NetOffice.WordApi.Selection selection = wordDocument.Application.Selection;
                    if (selection != null)
                    {
                        string sText = selection.Text;
                        if (!string.IsNullOrEmpty(sText))
                        {
                            string sOrig = sText.Trim();
                            string sPrompt = "";
                            string sExtraContext = "";
                            if (string.IsNullOrEmpty(sCustomPrompt))
                            {
                                if (string.IsNullOrEmpty(_settings.LanguageFile))
                                {
                                    sPrompt = OpenAIHelpers.Prompts[sMethod] + sOrig;
                                }
                                else
                                {
                                    sPrompt = _settings.Translate("OpenAI_Prompt_" + sMethod, OpenAIHelpers.Prompts[sMethod]) + sOrig;
                                }
                            }
                            else
                            {
                                sPrompt = sCustomPrompt + " " + sOrig;
                            }

                            // When context use is on, the rest of the document, cleaned by
                            // PrepareMessage with the selected text removed, is added ahead of the
                            // prompt.
                            if (_settings.OpenAI_UseCodeContext && _settings.OpenAIClient != null)
                            {
                                string sDocContext = PrepareMessage(wordDocument.Content.Text).Replace(sOrig, "");
                                if (!string.IsNullOrEmpty(sDocContext))
                                {
                                    string sIntroduction = "";
                                    if (string.IsNullOrEmpty(_settings.LanguageFile))
                                    {
                                        sIntroduction = OpenAIHelpers.Prompts["TextCompletionContext"];
                                    }
                                    else
                                    {
                                        sIntroduction = _settings.Translate("OpenAI_Prompt_text_context", OpenAIHelpers.Prompts["TextCompletionContext"]);
                                    }

                                    int max_tokens = OpenAISupportedEngines.MaxTokens(_settings.OpenAIClient.Engine);
                                    // The budget treats each token as three characters. For
                                    // example, if MaxTokens gives 4096, a 200-character prompt and
                                    // a 100-character introduction leave 12288 - 300 = 11988
                                    // characters of document text.
                                    int optimal_length = max_tokens * 3 - sPrompt.Length - sIntroduction.Length;
                                    sDocContext = StringUtilities.Truncate(sDocContext, optimal_length);
                                    sExtraContext = sIntroduction + " " + sDocContext;
                                }
                            }

                            if (!string.IsNullOrEmpty(sExtraContext))
                            {
                                // The document context comes first, followed by the fixed "||**||"
                                // separator and then the instruction with the selected text.
                                sPrompt = sExtraContext + "||**||" + sPrompt;
                            }

                            // Streaming is used only when enabled and when the default code
                            // engine's name does not start with "o1". Otherwise the request runs
                            // synchronously and blocks until the answer arrives.
                            if (_settings.OpenAIStreamResults && !_settings.OpenAIDefaultCodeEngine.StartsWith("o1"))
                            {
                                string process = System.Guid.NewGuid().ToString();
                                OpenAIBackgroundTask newTask = new OpenAIBackgroundTask(_settings);
                                newTask.Client.Engine = _settings.OpenAIDefaultCodeEngine;
                                newTask.Client.N = 1;
                                newTask.Client.UseStream = true;

                                StreamingContext newContext = new StreamingContext();
                                newContext.Setting = _settings;
                                // The handlers get the Word selection through this context object,
                                // since they are static and have no other link to it.
                                newContext.CurrentSelection = selection;
                                newContext.InitialSelectionText = selection.Text;
                                newTask.CurrentContext = newContext;

                                // Word's InsertAfter widens the selection to include the inserted
                                // text. Each streamed chunk therefore lands after the marker, and
                                // the whole widened selection is later replaced by the final
                                // answer.
                                selection.InsertAfter(" ==> ");

                                newTask.OpenAIBackgroundTaskChunk_Recieved += newTask_OpenAIBackgroundTaskChunk_Recieved;
                                newTask.OpenAIBackgroundTaskStreaming_Finished += newTask_OpenAIBackgroundTaskStreaming_Finished;

                                newTask.StartOpenAICompletitionStreamBackground(sPrompt, process);
                            }
                            else
                            {
                                string sResult = _settings.GetOpenAICompletitionTask(sPrompt);
                                if (!string.IsNullOrEmpty(sResult))
                                {
                                    sResult = sResult.Trim();
                                    // Strips one leading colon, then one leading period, then any
                                    // newlines this exposes. Example: ":\n\nText" becomes "Text".
                                    if (sResult.StartsWith(":"))
                                    {
                                        sResult = sResult.Substring(1);
                                    }
                                    if (sResult.StartsWith("."))
                                    {
                                        sResult = sResult.Substring(1);
                                    }
                                    while (sResult.StartsWith("\n"))
                                    {
                                        sResult = sResult.Substring(1);
                                    }

                                    sResult = string.Join(Environment.NewLine, StringUtilities.SplitInLines(sResult));

                                    _settings.LogEvent("OpenAI Response: " + sResult, true);

                                    // The replacement is done inside the untrimmed text, so
                                    // surrounding whitespace stays. Example: a selection of "Hello
                                    // " keeps its trailing space after the answer.
                                    selection.Text = sText.Replace(sOrig, sResult);
                                }
                                else
                                {
                                    // With an empty answer, the last request sent is shown,
                                    // followed by the client's last error if there is one.
                                    MessageBox.Show(_settings.OpenAIClient.Requests[_settings.OpenAIClient.Requests.Count - 1]);
                                    if (_settings.OpenAIClient.Errors.Count > 0)
                                    {
                                        MessageBox.Show(_settings.OpenAIClient.Errors[_settings.OpenAIClient.Errors.Count - 1]);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _settings.ShowError(ex);
            }
        }

        /// <summary>
        /// Runs when streaming ends and replaces the selection, which now holds the original text,
        /// the marker and the chunks, with the complete first answer. Screen updating is off while
        /// the asterisk markers are turned into bold text, and is turned back on in the catch path
        /// as well.
        /// </summary>
        private static void newTask_OpenAIBackgroundTaskStreaming_Finished(object sender, OpenAIBackgroundStreamTaskEventArgs e)
        {
            OpenAIBackgroundTask backgroundTask = (OpenAIBackgroundTask)sender;
            StreamingContext context = (StreamingContext)backgroundTask.CurrentContext;
            try
            {
                string result = e.Processor.Answers[0];

                NetOffice.WordApi.Selection selection = context.CurrentSelection;

                selection.Document.Application.ScreenUpdating = false;
                selection.Text = result;
                // The triple-asterisk pattern must run first. The double pattern would otherwise
                // match "**a**" inside "***a***" and leave a stray asterisk on each side.
                FormatTextInSelection(selection, "\\*\\*\\*[!\\*]*\\*\\*\\*", "***");
                FormatTextInSelection(selection, "\\*\\*[!\\*]*\\*\\*", "**");
                selection.Document.Application.ScreenUpdating = true;
            }
            catch (Exception ex)
            {
                context.Setting.ShowError(ex);
                context.CurrentSelection.Document.Application.ScreenUpdating = true;
            }
        }

        /// <summary>
        /// Appends each streamed piece to the end of the selection, which grows with each insert,
        /// so the text builds up live in the document.
        /// </summary>
        private static void newTask_OpenAIBackgroundTaskChunk_Recieved(object sender, OpenAIBackgroundStreamTaskEventArgs e)
        {
            OpenAIBackgroundTask backgroundTask = (OpenAIBackgroundTask)sender;
            StreamingContext context = (StreamingContext)backgroundTask.CurrentContext;
            try
            {
                context.CurrentSelection.InsertAfter(e.Processor.CurrentChunk);
            }
            catch (Exception ex)
            {
                context.Setting.ShowError(ex);
            }
        }

        /// <summary>
        /// Cleans document text before it is used as context. It removes sentences repeated when
        /// split on periods, then lines repeated when split on newlines. It drops empty lines and
        /// double quotes, and turns colons, vertical tabs and "nbsp" forms into spaces. Double
        /// spaces are collapsed in a single pass only, so a run of four spaces becomes two. Null or
        /// empty input returns "".
        /// </summary>
        public static string PrepareMessage(string message)
        {
            string answer = "";
            if (!string.IsNullOrEmpty(message))
            {
                string[] lstParts = StringUtilities.FindRepeatingSentences(message, ".");
                if (lstParts.Length > 0)
                {
                    answer = StringUtilities.ReplacePhrases(message, lstParts, "");
                }
                else
                {
                    answer = message;
                }

                string[] lstLines = StringUtilities.FindRepeatingSentences(answer, Environment.NewLine);
                if (lstLines.Length > 0)
                {
                    answer = StringUtilities.ReplacePhrases(answer, lstLines, "");
                }

                answer = StringUtilities.RemoveEmptyLines(answer, true).Replace("\"", "").Replace(":", " ").Replace("\v", " ").Replace("&nbsp", " ").Replace("NBSP", " ").Replace("nbsp", " ").Replace("&amp;nbsp;", " ").Replace("  ", " ").Replace(" ", " ").Replace("\\\\", "\\");
            }
            return answer;
        }

        /// <summary>
        /// Prepends a disclaimer header to sCode when one is given; with an empty disclaimer, the
        /// code is returned unchanged.
        /// </summary>
        public static string AddDisclaimerInformation(string sDisclaimerInfo, string sCode, Setting _settings)
        {
            string sNewCode = "";
            if (!string.IsNullOrEmpty(sDisclaimerInfo))
            {
                //add build information
                string sBuild = _settings.AddInName + " (Standard Edition) built " + System.DateTime.Today.ToShortDateString();
                // The add-in name, edition and today's short date are passed to
                // StringUtilities.Fill with 73 and a space, and then closed with "*". The result
                // replaces the {BuildInformation} placeholder.
                sBuild = StringUtilities.Fill(sBuild, 73, ' ') + "*";
                sDisclaimerInfo = sDisclaimerInfo.Replace("{BuildInformation}", sBuild);
                sNewCode = sNewCode + sDisclaimerInfo + Environment.NewLine;
            }
            sNewCode = sNewCode + sCode;

            return sNewCode;
        }

        /// <summary>
        /// Finds each marker-wrapped run inside the selection, removes the markers and makes the
        /// text bold. Each successful Find.Execute moves the selection onto the match, which is why
        /// selection.Range is read inside the loop. Because the markers are removed, text that is
        /// done no longer matches, and the loop ends when Execute finds nothing.
        /// </summary>
        public static void FormatTextInSelection(NetOffice.WordApi.Selection selection, string marker, string realMarker)
        {
            Find markerFind = selection.Find;
            markerFind.ClearFormatting();
            // The wildcard patterns passed in match the marker, then a run with no asterisks, then
            // the marker again, so nested or unmatched asterisks are left alone.
            markerFind.Text = marker;
            markerFind.Forward = true;
            markerFind.Wrap = NetOffice.WordApi.Enums.WdFindWrap.wdFindContinue;
            markerFind.MatchWildcards = true;
            markerFind.Replacement.ClearFormatting();
            while (markerFind.Execute())
            {
                Range range = selection.Range;
                string text = range.Text;
                if (text.StartsWith(realMarker) && text.EndsWith(realMarker))
                {
                    // Example: with realMarker "***", "***Title***" becomes "Title". It is set
                    // bold and its font size grows by one, because only the three-character marker
                    // gets the size increase.
                    string newtext = text.Substring(realMarker.Length, text.Length - realMarker.Length * 2);
                    range.Text = newtext;
                    range.Font.Bold = 1;
                    if (realMarker.Length > 2)
                    {
                        range.Font.Size = range.Font.Size + 1;
                    }
                }
            }
        }

        /// <summary>
        /// Convenience overload that takes the registry path, ProgID and log writer from the
        /// settings.
        /// </summary>
        public static void StoreLastError(Exception throwedException, Setting _settings, string Function)
        {
            AddInHelpers.StoreLastError(throwedException,
                _settings.AddInRegistryPath, _settings.AddInProgId, Function,
                _settings.LogFileHandler);
        }

        /// <summary>
        /// Records an error without showing anything. It writes three lines to the log when a
        /// writer is present, then stores the messages under HKEY_CURRENT_USER at addinRegistryKey
        /// + progId, joined with no separator. Every exception inside is swallowed, so error
        /// reporting can never throw.
        /// </summary>
        public static void StoreLastError(Exception throwedException, string addinRegistryKey, string progId, string Function, StreamWriter logFileHandler = null)
        {
            try
            {
                if (logFileHandler != null)
                {
                    logFileHandler.WriteLine("Error in function:" + Function);
                    logFileHandler.WriteLine(ZallaFen.ExHandlerFunctions.ExMessage(throwedException, true));
                    logFileHandler.WriteLine("------------------------------------");
                }

                RegistryKey regKey = Registry.CurrentUser.CreateSubKey(addinRegistryKey + progId, RegistryKeyPermissionCheck.ReadWriteSubTree);
                regKey.SetValue("LastError", "An error occured in " + Function);
                regKey.SetValue("LastException", throwedException.Message);
                // LastInnerException is written only when an inner exception exists. An older
                // value from a previous error is left in place otherwise.
                if (throwedException.InnerException != null)
                {
                    regKey.SetValue("LastInnerException", throwedException.InnerException.Message);
                }

                regKey.Close();
            }
            catch (Exception)
            {
                //Bypass 
            }
        }
    }
}

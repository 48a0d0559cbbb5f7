/*
 * Wraps Office automation calls for an Outlook add-in. It finds and removes command bar controls
 * in the VBA editor, reads the active Outlook item and its Word editor, and reads, lists and
 * imports VBA code, modules and references through the editor's object model. Nearly every method
 * takes its VBA editor, Outlook application and logging details from the Setting passed in. Each
 * of those catches any exception, records it through AddInHelpers.StoreLastError with a method
 * tag, and returns a default such as null, false, an empty string or an empty list instead of
 * throwing. Several lookups chain: ActiveSelectedText goes through ActiveSelection, ActiveDocument
 * and GetInspector, and the member-listing methods run each code line through GetCode_MemberType,
 * GetCode_Accessibility and GetCode_ProcName. The text-parsing helpers split a module's code into
 * whole lines and match fixed keyword prefixes, so they rely on unindented declarations.
 */
using NetOffice.OutlookApi;
using NetOffice.OutlookApi.Enums;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using LorbeLia;
using ZallaFen.VBE;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Exception = System.Exception;
using Task = System.Threading.Tasks.Task;

namespace ZallaFen
{
    public static class NetOfficeHelpers
    {


        /// <summary>
        /// Removes the popup control whose tag is controlName from the VBE main menu bar. The bar
        /// named "Menüleiste" is tried first, and "Menu Bar" is used only when that gives null. A
        /// missing popup is not an error and leaves the menu unchanged.
        /// </summary>
        public static void DeleteControl(Setting _settings, string controlName)
        {
            try
            {
                // BarExists is asked first because it never throws, so a missing "Menüleiste"
                // cannot raise an exception here; the index lookup then runs a second time to
                // fetch the bar itself.
                NetOffice.OfficeApi.CommandBar StdBar = BarExists(_settings, "Menüleiste") ? _settings.VBE.CommandBars["Menüleiste"] : null;
                if (StdBar == null)
                {
                    // If this fallback lookup fails, control goes to the catch, the failure is
                    // logged with the control name and nothing is deleted.
                    StdBar = _settings.VBE.CommandBars["Menu Bar"];
                }
                if (StdBar != null)
                {
                    // FindControl's third argument is the tag, so the match is on the tag and not
                    // on the caption. The Id is passed as Type.Missing, so any popup with that tag
                    // qualifies and the first one found is the one deleted.
                    NetOffice.OfficeApi.CommandBarControl cmdControl = StdBar.FindControl(NetOffice.OfficeApi.Enums.MsoControlType.msoControlPopup, System.Type.Missing, controlName);
                    if (cmdControl != null)
                    {
                        cmdControl.Delete();
                    }
                }
            }
            catch (Exception ex)
            {
                AddInHelpers.StoreLastError(ex, _settings.AddInRegistryPath, _settings.AddInProgId, "DeleteControl: " + controlName, _settings.LogFileHandler);
            }
        }
        /// <summary>
        /// Deletes the command bar named barName from the VBE's CommandBars. A failed lookup or
        /// delete is logged under "DeleteBar: " plus the name, and the method still returns
        /// normally.
        /// </summary>
        public static void DeleteBar(Setting _settings, string barName)
        {
            try
            {
                NetOffice.OfficeApi.CommandBar cmdBar;
                cmdBar = _settings.VBE.CommandBars[barName];
                if (cmdBar != null)
                {
                    cmdBar.Delete();
                }
            }
            catch (Exception ex)
            {
                AddInHelpers.StoreLastError(ex, _settings.AddInRegistryPath, _settings.AddInProgId, "DeleteBar: " + barName, _settings.LogFileHandler);
            }
        }

        /// <summary>
        /// Probe used before indexing CommandBars by a name that may not exist. The catch is empty
        /// and logs nothing, so any exception from the lookup leaves the result false. That lets
        /// the other methods call it inside a conditional without adding error entries.
        /// </summary>
        public static bool BarExists(Setting _settings, string barName)
        {
            bool result = false;
            try
            {
                NetOffice.OfficeApi.CommandBar cmdBar;
                cmdBar = _settings.VBE.CommandBars[barName];
                if (cmdBar != null)
                {
                    result = true;
                }
            }
            catch (Exception ex)
            {
            }
            return result;
        }
        /// <summary>
        /// Uses the same bar choice as DeleteControl but returns the matching popup instead of
        /// deleting it. The result is null when there is no bar, no popup with that tag, or an
        /// error.
        /// </summary>
        public static NetOffice.OfficeApi.CommandBarControl GetMainBarPopup(Setting _settings, string barPopupName)
        {
            NetOffice.OfficeApi.CommandBarControl result = null;
            try
            {
                NetOffice.OfficeApi.CommandBar StdBar = BarExists(_settings, "Menüleiste") ? _settings.VBE.CommandBars["Menüleiste"] : null;
                if (StdBar == null)
                {
                    StdBar = _settings.VBE.CommandBars["Menu Bar"];
                }
                if (StdBar != null)
                {
                    result = StdBar.FindControl(NetOffice.OfficeApi.Enums.MsoControlType.msoControlPopup, System.Type.Missing, barPopupName);
                }
            }
            catch (Exception ex)
            {
                AddInHelpers.StoreLastError(ex, _settings.AddInRegistryPath, _settings.AddInProgId, "GetMainBarPopup: " + barPopupName, _settings.LogFileHandler);
            }
            return result;
        }
        /// <summary>
        /// Returns the VBE main menu bar: "Menüleiste" if that exists, otherwise "Menu Bar". The
        /// result is null only when the fallback lookup fails, and that failure is logged under
        /// "GetMainBar".
        /// </summary>
        public static NetOffice.OfficeApi.CommandBar GetMainBar(Setting _settings)
        {
            NetOffice.OfficeApi.CommandBar result = null;
            try
            {
                NetOffice.OfficeApi.CommandBar StdBar = BarExists(_settings, "Menüleiste") ? _settings.VBE.CommandBars["Menüleiste"] : null;
                if (StdBar == null)
                {
                    StdBar = _settings.VBE.CommandBars["Menu Bar"];
                }
                result = StdBar;
            }
            catch (Exception ex)
            {
                AddInHelpers.StoreLastError(ex, _settings.AddInRegistryPath, _settings.AddInProgId, "GetMainBar", _settings.LogFileHandler);
            }
            return result;
        }
        /// <summary>
        /// Finds a plain button (msoControlButton) on the main menu bar by its tag and returns it,
        /// or null when none matches.
        /// </summary>
        public static NetOffice.OfficeApi.CommandBarButton GetMainBarButton(Setting _settings, string buttonTag)
        {
            NetOffice.OfficeApi.CommandBarButton result = null;
            try
            {
                // Reuses GetMainBar, so the same "Menüleiste" then "Menu Bar" order applies, and a
                // failure there is logged under GetMainBar rather than here.
                NetOffice.OfficeApi.CommandBar StdBar = GetMainBar(_settings);
                if (StdBar != null)
                {
                    NetOffice.OfficeApi.CommandBarControl cmdButton = StdBar.FindControl(NetOffice.OfficeApi.Enums.MsoControlType.msoControlButton, System.Type.Missing, buttonTag);
                    if (cmdButton != null)
                    {
                        // FindControl returns a general CommandBarControl. A CommandBarButton
                        // wrapper is built over the same underlying COM object to reach button
                        // members such as ShortcutText.
                        result = new NetOffice.OfficeApi.CommandBarButton(cmdButton, cmdButton.UnderlyingObject);
                    }
                }
            }
            catch (Exception ex)
            {
                AddInHelpers.StoreLastError(ex, _settings.AddInRegistryPath, _settings.AddInProgId, "GetMainBarButton: " + buttonTag, _settings.LogFileHandler);
            }
            return result;
        }

        /// <summary>
        /// Sets the shortcut text shown on the given button to key.ToString(), and skips a null
        /// button. Only that text changes: nothing in this method registers the key itself.
        /// </summary>
        public static void AssignHotKey(Setting _settings, NetOffice.OfficeApi.CommandBarButton button, HotKey key)
        {
            try
            {
                if (button != null)
                {
                    button.ShortcutText = key.ToString();
                }
            }
            catch (Exception ex)
            {
                AddInHelpers.StoreLastError(ex, _settings.AddInRegistryPath, _settings.AddInProgId, "AssignHotKey: " + button.Tag, _settings.LogFileHandler);
            }
        }
        /// <summary>
        /// Counterpart of AssignHotKey: blanks the shortcut text on the given button by setting it
        /// to an empty string.
        /// </summary>
        public static void RemoveHotKey(Setting _settings, NetOffice.OfficeApi.CommandBarButton button)
        {
            try
            {
                if (button != null)
                {
                    button.ShortcutText = "";
                }
            }
            catch (Exception ex)
            {
                AddInHelpers.StoreLastError(ex, _settings.AddInRegistryPath, _settings.AddInProgId, "RemoveHotKey: " + button.Tag, _settings.LogFileHandler);
            }
        }
        /// <summary>
        /// Unlike GetMainBarButton, this overload looks on the add-in's own bar, named by
        /// Setting.AddInBarName, and not on the main menu bar. When no button carries the tag,
        /// nothing changes and nothing is logged.
        /// </summary>
        public static void AssignHotKey(Setting _settings, string buttonTag, HotKey key)
        {
            NetOffice.OfficeApi.CommandBarButton button = null;
            try
            {
                // A failure in this name lookup is caught and logged with the button tag.
                NetOffice.OfficeApi.CommandBar StdBar = _settings.VBE.CommandBars[Setting.AddInBarName];
                if (StdBar != null)
                {
                    NetOffice.OfficeApi.CommandBarControl cmdButton = StdBar.FindControl(NetOffice.OfficeApi.Enums.MsoControlType.msoControlButton, System.Type.Missing, buttonTag);
                    if (cmdButton != null)
                    {
                        button = new NetOffice.OfficeApi.CommandBarButton(cmdButton, cmdButton.UnderlyingObject);
                    }
                    if (button != null)
                    {
                        button.ShortcutText = key.ToString();
                    }
                }

            }
            catch (Exception ex)
            {
                AddInHelpers.StoreLastError(ex, _settings.AddInRegistryPath, _settings.AddInProgId, "AssignHotKey: " + buttonTag, _settings.LogFileHandler);
            }
        }
        /// <summary>
        /// Mirror of the tag-based AssignHotKey: finds the button on the add-in bar by its tag and
        /// sets its shortcut text to an empty string.
        /// </summary>
        public static void RemoveHotKey(Setting _settings, string buttonTag)
        {
            NetOffice.OfficeApi.CommandBarButton button = null;
            try
            {
                NetOffice.OfficeApi.CommandBar StdBar = _settings.VBE.CommandBars[Setting.AddInBarName];
                if (StdBar != null)
                {
                    NetOffice.OfficeApi.CommandBarControl cmdButton = StdBar.FindControl(NetOffice.OfficeApi.Enums.MsoControlType.msoControlButton, System.Type.Missing, buttonTag);
                    if (cmdButton != null)
                    {
                        button = new NetOffice.OfficeApi.CommandBarButton(cmdButton, cmdButton.UnderlyingObject);
                    }
                    if (button != null)
                    {
                        button.ShortcutText = "";
                    }
                }

            }
            catch (Exception ex)
            {
                AddInHelpers.StoreLastError(ex, _settings.AddInRegistryPath, _settings.AddInProgId, "RemoveHotKey: " + buttonTag, _settings.LogFileHandler);
            }
        }

        /// <summary>
        /// Linear search that returns the first button whose Tag equals buttonTag, or null when
        /// none matches. A null list throws inside the try; that is logged and null is returned.
        /// </summary>
        public static NetOffice.OfficeApi.CommandBarButton FindButtonByTag(Setting _settings, List<NetOffice.OfficeApi.CommandBarButton> lstButtons, string buttonTag)
        {
            NetOffice.OfficeApi.CommandBarButton result = null;
            try
            {
                // Tags are compared with ==, which is ordinal and case-sensitive; for example
                // "Run" does not match "run".
                for (int i = 0; i < lstButtons.Count; i++)
                {
                    if (lstButtons[i].Tag == buttonTag)
                    {
                        result = lstButtons[i];
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                AddInHelpers.StoreLastError(ex, _settings.AddInRegistryPath, _settings.AddInProgId, "FindButtonByTag: " + buttonTag, _settings.LogFileHandler);
            }
            return result;
        }

        /// <summary>
        /// Returns the item shown in the active Outlook inspector window, or null when no inspector
        /// is open. The result is an untyped object that GetItemType can classify.
        /// </summary>
        public static object CurrentItem(Setting _settings)
        {
            object result = null;
            try
            {
                NetOffice.OutlookApi._Inspector i = GetInspector(_settings);
                if (i != null)
                {
                    result = i.CurrentItem;
                }
            }
            catch (Exception ex)
            {
                AddInHelpers.StoreLastError(ex, _settings.AddInRegistryPath, _settings.AddInProgId, "CurrentItem", _settings.LogFileHandler);
            }
            return result;
        }
        /// <summary>
        /// Returns the application's active inspector, or null when none is active or the call
        /// fails.
        /// </summary>
        public static NetOffice.OutlookApi._Inspector GetInspector(Setting _settings)
        {
            NetOffice.OutlookApi._Inspector result = null;
            try
            {
                result = _settings.OutlookApplication.ActiveInspector();
            }
            catch (Exception ex)
            {
                AddInHelpers.StoreLastError(ex, _settings.AddInRegistryPath, _settings.AddInProgId, "GetInspector", _settings.LogFileHandler);
            }
            return result;
        }

        /// <summary>
        /// Same as GetInspector, but for the active explorer window.
        /// </summary>
        public static NetOffice.OutlookApi._Explorer GetExplorer(Setting _settings)
        {
            NetOffice.OutlookApi._Explorer result = null;
            try
            {
                result = _settings.OutlookApplication.ActiveExplorer();
            }
            catch (Exception ex)
            {
                AddInHelpers.StoreLastError(ex, _settings.AddInRegistryPath, _settings.AddInProgId, "GetExplorer", _settings.LogFileHandler);
            }
            return result;
        }
        /// <summary>
        /// Classifies the item by type tests in a fixed order and returns a label. Any item that is
        /// not a MailItem, NoteItem or AppointmentItem keeps "Unknown Item".
        /// </summary>
        public static string GetItemType(object item, Setting _settings)
        {
            string rctVal = "Unknown Item";
            try
            {
                // Null is handled first, so the type tests below never see it.
                if (item == null)
                {
                    rctVal = "Item is null";
                }
                else if (item is MailItem)
                {
                    rctVal = "MailItem";
                }
                else if (item is NoteItem)
                {
                    rctVal = "NoteItem";
                }
                else if (item is AppointmentItem)
                {
                    rctVal = "AppointmentItem";
                }
            }
            catch (Exception ex)
            {
                AddInHelpers.StoreLastError(ex, _settings.AddInRegistryPath, _settings.AddInProgId, "GetItemType", _settings.LogFileHandler);
            }
            return rctVal;
        }
        /// <summary>
        /// Returns the text of the Word selection in the active mail editor. Gives an empty string
        /// when there is no Word editor or an error occurs.
        /// </summary>
        public static string ActiveSelectedText(Setting _settings)
        {
            string result = "";
            try
            {
                NetOffice.WordApi.Selection sel = ActiveSelection(_settings);
                if (sel != null)
                {
                    result = sel.Text;
                }
            }
            catch (Exception ex)
            {
                AddInHelpers.StoreLastError(ex, _settings.AddInRegistryPath, _settings.AddInProgId, "ActiveSelectedText", _settings.LogFileHandler);
            }
            return result;
        }

        /// <summary>
        /// Takes the Selection from the Word Application that owns the editor document, so it
        /// reflects that application's current selection.
        /// </summary>
        public static NetOffice.WordApi.Selection ActiveSelection(Setting _settings)
        {

            NetOffice.WordApi.Selection result = null;
            try
            {
                NetOffice.WordApi.Document doc = ActiveDocument(_settings);
                if (doc != null)
                {
                    result = doc.Application.Selection;
                }
            }
            catch (Exception ex)
            {
                AddInHelpers.StoreLastError(ex, _settings.AddInRegistryPath, _settings.AddInProgId, "ActiveSelection", _settings.LogFileHandler);
            }
            return result;
        }

        /// <summary>
        /// Finds the Word document behind the mail editor, preferring an open inspector. In that
        /// case its WordEditor is used only when the editor type is Word; otherwise the result is
        /// null and the explorer is not consulted. The explorer's inline response editor is tried
        /// only when no inspector is active. The "as" casts give null, not an exception, for an
        /// object of another type.
        /// </summary>
        public static NetOffice.WordApi.Document ActiveDocument(Setting _settings)
        {
            NetOffice.WordApi.Document result = null;
            try
            {
                NetOffice.OutlookApi._Inspector inspector = GetInspector(_settings);
                if (inspector != null)
                {
                    // Only a Word editor yields a Word document; any other editor type leaves the
                    // result null.
                    if (inspector.EditorType == NetOffice.OutlookApi.Enums.OlEditorType.olEditorWord)
                    {
                        result = inspector.WordEditor as NetOffice.WordApi.Document;
                    }
                }
                else
                {
                    NetOffice.OutlookApi._Explorer explorer = GetExplorer(_settings);
                    if (explorer != null)
                    {
                        // Null when no reply is being written inline in the explorer.
                        result = explorer.ActiveInlineResponseWordEditor as NetOffice.WordApi.Document;
                    }
                }
            }
            catch (Exception ex)
            {
                AddInHelpers.StoreLastError(ex, _settings.AddInRegistryPath, _settings.AddInProgId, "ActiveSelection", _settings.LogFileHandler);
            }
            return result;
        }

        /// <summary>
        /// Reads the "VBE" property of the Outlook application through NetOffice's known-reference
        /// property getter. That getter uses the application's own factory to wrap the returned COM
        /// object as a VBIDEApi.VBE. Errors are logged and give null.
        /// </summary>
        public static NetOffice.VBIDEApi.VBE GetVBE(Setting _settings)
        {
            NetOffice.VBIDEApi.VBE result = null;
            try
            {
                result = NetOffice.CorePropertyGetExtensions.ExecuteKnownReferencePropertyGet<NetOffice.VBIDEApi.VBE>(_settings.OutlookApplication.Factory, _settings.OutlookApplication, "VBE", NetOffice.VBIDEApi.VBE.LateBindingApiWrapperType);
            }
            catch (Exception ex)
            {
                AddInHelpers.StoreLastError(ex, _settings.AddInRegistryPath, _settings.AddInProgId, "GetVBE", _settings.LogFileHandler);
            }
            return result;
        }

        /// <summary>
        /// Same read as the Setting overload, but takes the application directly and swallows
        /// errors without logging, returning null. GetObjectSavedState relies on this overload.
        /// </summary>
        public static NetOffice.VBIDEApi.VBE GetVBE(NetOffice.OutlookApi.Application _application)
        {
            NetOffice.VBIDEApi.VBE result = null;
            try
            {
                result = NetOffice.CorePropertyGetExtensions.ExecuteKnownReferencePropertyGet<NetOffice.VBIDEApi.VBE>(_application.Factory, _application, "VBE", NetOffice.VBIDEApi.VBE.LateBindingApiWrapperType);
            }
            catch (Exception ex)
            {
            }
            return result;
        }

        /// <summary>
        /// Builds a selection from the cursor or highlighted text in the active code pane. Returns
        /// null when there is no active pane, no positive start line, or an error.
        /// </summary>
        public static ZallaFen.VBE.VBECodeSelection GetCode_Context(Setting _settings)
        {
            ZallaFen.VBE.VBECodeSelection result = null;
            try
            {
                _settings.LogEvent("GetCode_Context");
                // Null when no code window is active, which skips everything below.
                if (_settings.VBE.ActiveCodePane != null)
                {
                    int startLine = 0;
                    int endLine = 0;
                    int startColumn = 0;
                    int endColumn = 0;
                    // GetSelection fills its out arguments in the order start line, start column,
                    // end line, end column, which is not the order in which the locals above are
                    // declared.
                    _settings.VBE.ActiveCodePane.GetSelection(out startLine, out startColumn, out endLine, out endColumn);
                    if (startLine > 0)
                    {
                        result = new ZallaFen.VBE.VBECodeSelection();
                        result.StartLine = startLine;
                        result.StartColumn = startColumn;
                        result.EndLine = endLine;
                        result.EndColumn = endColumn;
                        result.Modulename = _settings.VBE.ActiveCodePane.CodeModule.Name;
                        result.Code = _settings.VBE.ActiveCodePane.CodeModule.Lines(startLine, endLine - startLine + 1);
                    }
                }
            }
            catch (Exception ex)
            {
                AddInHelpers.StoreLastError(ex, _settings.AddInRegistryPath, _settings.AddInProgId, "GetCode_Context", _settings.LogFileHandler);
            }
            return result;
        }

        /// <summary>
        /// Returns the whole procedure around a cursor position, optionally with the comment block
        /// directly above its header. The module text is read by name and split into lines, then an
        /// end line is searched downward and a header upward, each independently. Returns null when
        /// the position is null, the module gives no code, or no valid start and end pair is found.
        /// </summary>
        public static ZallaFen.VBE.VBECodeSelection GetCode_Context(Setting _settings, ZallaFen.VBE.VBECodePosition _position, bool _includePrecedingComments = true)
        {
            ZallaFen.VBE.VBECodeSelection rtrVal = null;
            try
            {
                if (_position != null)
                {

                    _settings.LogEvent("GetCode_Context From Position");
                    // Any module of the active project can be read by name, not only the one in
                    // the active pane.
                    string _codeModuleCode = NetOfficeHelpers.GetCode_ModuleCode(_settings, _position.Modulename);
                    if (!string.IsNullOrEmpty(_codeModuleCode))
                    {
                        // The split array is 0-based, so module line n is index n - 1.
                        string[] _codeLines = StringUtilities.SplitInLines(_codeModuleCode);
                        // Stays 0 when no end line is found; the final check also treats an end
                        // line at index 0 as not found.
                        int _endLine = 0;
                        // The end search starts at the cursor line's own array index, so a cursor
                        // on an end line finds that line. For example, a cursor on line 5 is index
                        // 4, and the search starts there. Only exact, unindented "End Sub",
                        // "End Function" or "End Property" lines match.
                        for (int j = _position.Line - 1; j < _codeLines.Length; j++)
                        {
                            if (_codeLines[j] == "End Sub" || _codeLines[j] == "End Function" || _codeLines[j] == "End Property")
                            {
                                _endLine = j;
                                break;
                            }
                        }
                        // -1 marks that no header has been found yet.
                        int _startLine = -1;
                        // Scans upward from the line below the cursor (the last line at the most)
                        // toward the top for the header. Once a header is found, the loop keeps
                        // going only while lines start with "'". Any other line, including a blank
                        // one, stops it.
                        for (int j = Math.Min(_position.Line, _codeLines.Length - 1); j >= 0; j--)
                        {

                            // Start line already found: keep collecting the comment lines directly above it.
                            if (_startLine >= 0)
                            {
                                // Indentation matters here: a comment line that begins with spaces
                                // does not start with "'", so it ends the collection.
                                if (!_codeLines[j].StartsWith("'"))
                                {
                                    break;
                                }
                                else
                                {
                                    if (_includePrecedingComments == true)
                                    {
                                        _startLine = j;
                                    }
                                }
                            }
                            // A header is recognised only when the line begins with Private,
                            // Public or Friend followed by Function, Sub or Property. A header
                            // without one of these modifiers, or an indented one, is not matched,
                            // and the scan keeps climbing. A collected comment line never matches
                            // here, because it starts with "'".
                            if (_codeLines[j].StartsWith("Private Function") ||
                                _codeLines[j].StartsWith("Public Function") ||
                                _codeLines[j].StartsWith("Friend Function") ||
                                _codeLines[j].StartsWith("Private Sub") ||
                                _codeLines[j].StartsWith("Public Sub") ||
                                _codeLines[j].StartsWith("Friend Sub") ||
                                _codeLines[j].StartsWith("Private Property") ||
                                _codeLines[j].StartsWith("Public Property") ||
                                _codeLines[j].StartsWith("Friend Property"))
                            {
                                // With comments requested, the loop carries on upward, and the
                                // branch above then moves the start onto each "'" line directly
                                // above the header.
                                _startLine = j;
                                // If comment collection flag is OFF, then there is no need to check above the procedure, return now.
                                if (_includePrecedingComments == false)
                                {
                                    break;
                                }
                            }
                        }
                        // The start must lie above the end. For example, start index 2 and end
                        // index 9 pass and yield 8 lines.
                        if (_startLine >= 0 && _endLine > 0 && _startLine < _endLine)
                        {
                            rtrVal = new VBECodeSelection();
                            rtrVal.StartLine = _startLine;
                            rtrVal.StartColumn = 1;
                            rtrVal.EndLine = _endLine;
                            // EndColumn is the length of the end line, so "End Sub" gives 7.
                            rtrVal.EndColumn = _codeLines[_endLine].Length;
                            rtrVal.Modulename = _position.Modulename;
                            string _codeSelection = "";
                            // Joins the lines with CRLF between them and none after the last.
                            for (int xx = _startLine; xx <= _endLine; xx++)
                            {
                                if (!string.IsNullOrEmpty(_codeSelection))
                                {
                                    _codeSelection += "\r\n";
                                }
                                _codeSelection += _codeLines[xx];
                            }
                            rtrVal.Code = _codeSelection;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AddInHelpers.StoreLastError(ex, _settings.AddInRegistryPath, _settings.AddInProgId, "GetCode_Context", _settings.LogFileHandler);
            }
            return rtrVal;
        }

        /// <summary>
        /// Like the parameterless GetCode_Context, but keeps only the selection's 1-based start
        /// line and column and the module name. Returns null when there is no active pane or the
        /// start line is not positive. The result can feed the position overload of
        /// GetCode_Context.
        /// </summary>
        public static ZallaFen.VBE.VBECodePosition GetCode_Position(Setting _settings)
        {
            ZallaFen.VBE.VBECodePosition rtrVal = null;
            try
            {
                if (_settings.VBE.ActiveCodePane != null)
                {
                    _settings.LogEvent("GetCode_Position");
                    int startLine = 0;
                    int endLine = 0;
                    int startColumn = 0;
                    int endColumn = 0;
                    _settings.VBE.ActiveCodePane.GetSelection(out startLine, out startColumn, out endLine, out endColumn);
                    if (startLine > 0)
                    {
                        rtrVal = new ZallaFen.VBE.VBECodePosition();
                        rtrVal.Line = startLine;
                        rtrVal.Column = startColumn;
                        rtrVal.Modulename = _settings.VBE.ActiveCodePane.CodeModule.Name;
                    }
                }
            }
            catch (Exception ex)
            {
                AddInHelpers.StoreLastError(ex, _settings.AddInRegistryPath, _settings.AddInProgId, "GetCode_Position", _settings.LogFileHandler);
            }
            return rtrVal;
        }

        /// <summary>
        /// Lists the names of the standard modules in the active project, in VBComponents order.
        /// Returns an empty list when no project is active or on error.
        /// </summary>
        public static List<string> GetStandardModules(Setting _settings)
        {
            List<string> rtrVal = new List<string>();
            try
            {
                if (_settings.VBE.ActiveVBProject != null)
                {
                    _settings.LogEvent("GetCode_StandardModules");
                    foreach (NetOffice.VBIDEApi.VBComponent comp in _settings.VBE.ActiveVBProject.VBComponents)
                    {
                        // This type check leaves out class modules and every other component type.
                        if (comp.Type == NetOffice.VBIDEApi.Enums.vbext_ComponentType.vbext_ct_StdModule)
                        {
                            rtrVal.Add(comp.Name);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AddInHelpers.StoreLastError(ex, _settings.AddInRegistryPath, _settings.AddInProgId, "GetStandardModules", _settings.LogFileHandler);
            }
            return rtrVal;
        }
        /// <summary>
        /// Same as GetStandardModules, but keeps only class modules.
        /// </summary>
        public static List<string> GetClassModules(Setting _settings)
        {
            List<string> rtrVal = new List<string>();
            try
            {
                if (_settings.VBE.ActiveVBProject != null)
                {
                    _settings.LogEvent("GetClassModules");
                    foreach (NetOffice.VBIDEApi.VBComponent comp in _settings.VBE.ActiveVBProject.VBComponents)
                    {
                        if (comp.Type == NetOffice.VBIDEApi.Enums.vbext_ComponentType.vbext_ct_ClassModule)
                        {
                            rtrVal.Add(comp.Name);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AddInHelpers.StoreLastError(ex, _settings.AddInRegistryPath, _settings.AddInProgId, "GetClassModules", _settings.LogFileHandler);
            }
            return rtrVal;
        }
        public static string GetCode_ModuleCode(Setting _settings, string _modulename)
        {
            string rtrVal = "";
            try
            {
                if (_settings.VBE.ActiveVBProject != null)
                {
                    _settings.LogEvent("GetCode_ModuleCode: " + _modulename);
                    NetOffice.VBIDEApi.VBComponent comp = null;
                    comp = _settings.VBE.ActiveVBProject.VBComponents[_modulename];
                    if (comp != null)
                    {
                        rtrVal = comp.CodeModule.Lines(1, comp.CodeModule.CountOfLines);
                    }
                }
            }
            catch (Exception ex)
            {
                AddInHelpers.StoreLastError(ex, _settings.AddInRegistryPath, _settings.AddInProgId, "GetCode_ModuleCode", _settings.LogFileHandler);
            }
            return rtrVal;
        }
        /// <summary>
        /// Extracts the member name from a declaration line, choosing how to parse by
        /// GetCode_MemberType. A line classed as unknown matches no case and returns an empty
        /// string. The result is trimmed.
        /// </summary>
        public static string GetCode_ProcName(string _codeLine)
        {
            string rtrVal = "";
            MemberType _memberType = GetCode_MemberType(_codeLine);
            switch (_memberType)
            {
                case MemberType.mt_PropertyGetter:
                case MemberType.mt_PropertyLetter:
                case MemberType.mt_PropertySetter:
                    // "Property " plus "Get ", "Let " or "Set " is 13 characters. For example,
                    // "Public Property Get Name() As String" gives "Name"; the code module knows
                    // the property by that name.
                    rtrVal = _codeLine.Substring(_codeLine.IndexOf("Property ") + 13).Split('(')[0];
                    break;
                case MemberType.mt_Function:
                    // A function name ends at the first "(" on the line; "Function " is 9
                    // characters. For example, "Private Function Calc(a As Long) As Long" gives
                    // start 17 and "(" at 21, so the name is "Calc". With no "(" at all, the rest
                    // of the line after "Function " is taken.
                    int _endOfMemberName = _codeLine.IndexOf("(");
                    int _startOfMemberName = _codeLine.IndexOf("Function ") + 9;
                    if (_endOfMemberName > 0)
                    {
                        rtrVal = _codeLine.Substring(_startOfMemberName, _endOfMemberName - _startOfMemberName);
                    }
                    else
                    {
                        rtrVal = _codeLine.Substring(_startOfMemberName);
                    }
                    break;
                case MemberType.mt_Sub:
                    // The name ends at the parameter list. For example, "Public Sub Run()" gives
                    // "Run", and "Sub Go(x)" gives "Go".
                    rtrVal = _codeLine.Substring(_codeLine.IndexOf("Sub ") + 4).Split('(')[0];
                    break;
            }
            return rtrVal.Trim();
        }
        /// <summary>
        /// Reads the access modifier from the start of the line. The trailing space in each prefix
        /// keeps a word like "PublicX" from matching. A line with leading spaces or no modifier
        /// gives ma_Unknown.
        /// </summary>
        public static MemberAccessibility GetCode_Accessibility(string _codeLine)
        {
            MemberAccessibility rtrVal = MemberAccessibility.ma_Unknown;

            if (_codeLine.StartsWith("Public "))
            {
                rtrVal = MemberAccessibility.ma_Public;
            }
            else if (_codeLine.StartsWith("Private "))
            {
                rtrVal = MemberAccessibility.ma_Private;
            }
            else if (_codeLine.StartsWith("Friend "))
            {
                rtrVal = MemberAccessibility.ma_Friend;
            }
            return rtrVal;
        }

        /// <summary>
        /// Tests substrings anywhere in the line, so the order of the tests decides: any line
        /// containing "Function " counts as a function, even if it also holds another keyword.
        /// Lines whose comments or strings contain these words are classified too. A bare "End Sub"
        /// or "Exit Function" line has no trailing space after the keyword and stays unknown.
        /// </summary>
        public static MemberType GetCode_MemberType(string _codeLine)
        {
            MemberType rtrVal = MemberType.mt_Unknown;
            if (_codeLine.Contains("Function "))
            {
                rtrVal = MemberType.mt_Function;
            }
            else if (_codeLine.Contains("Sub "))
            {
                rtrVal = MemberType.mt_Sub;
            }
            else if (_codeLine.Contains("Property Get "))
            {
                rtrVal = MemberType.mt_PropertyGetter;
            }
            else if (_codeLine.Contains("Property Let "))
            {
                rtrVal = MemberType.mt_PropertyLetter;
            }
            else if (_codeLine.Contains("Property Set "))
            {
                rtrVal = MemberType.mt_PropertySetter;
            }
            return rtrVal;
        }

        /// <summary>
        /// Returns true only when the active project's VBComponents returns a non-null component
        /// for the name. No active project, a null component or a failed lookup all give false;
        /// only the failed lookup is logged.
        /// </summary>
        public static bool ModuleExists(Setting _settings, string _modulename)
        {
            bool rtrVal = false;
            try
            {
                if (_settings.VBE.ActiveVBProject != null)
                {
                    _settings.LogEvent("ModuleExists: " + _modulename);
                    NetOffice.VBIDEApi.VBComponent comp = null;
                    comp = _settings.VBE.ActiveVBProject.VBComponents[_modulename];
                    if (comp != null)
                    {
                        rtrVal = true;
                    }
                }
            }
            catch (Exception ex)
            {
                AddInHelpers.StoreLastError(ex, _settings.AddInRegistryPath, _settings.AddInProgId, "ModuleExists", _settings.LogFileHandler);
            }
            return rtrVal;
        }
        /// <summary>
        /// Returns one VBECodeProcedure for each line that GetCode_MemberType classifies, in line
        /// order, with the 0-based line index. That includes any line matching a keyword, such as a
        /// comment. Returns an empty list when the module does not exist or on error.
        /// </summary>
        public static System.Collections.Generic.List<ZallaFen.VBE.VBECodeProcedure> GetCode_ListAllMembers(Setting _settings, string _modulename)
        {
            System.Collections.Generic.List<ZallaFen.VBE.VBECodeProcedure> rtrVal = new System.Collections.Generic.List<ZallaFen.VBE.VBECodeProcedure>();
            try
            {
                // ModuleExists already deals with a missing project or module, so the direct
                // lookup below runs only for a module it found.
                if (ModuleExists(_settings, _modulename) == true)
                {
                    NetOffice.VBIDEApi.VBComponent comp = _settings.VBE.ActiveVBProject.VBComponents[_modulename];
                    int _countOfLines = comp.CodeModule.CountOfLines;
                    string _moduleCode = comp.CodeModule.Lines(1, _countOfLines);
                    // The same full module text is also passed to each VBECodeProcedure, together
                    // with its code module, accessibility, member type, declaration line and
                    // index.
                    string[] _codeLines = StringUtilities.SplitInLines(_moduleCode);
                    for (int i = 0; i < _codeLines.Length; i++)
                    {
                        string _codeLine = _codeLines[i];

                        MemberAccessibility _accessibility = GetCode_Accessibility(_codeLine);
                        MemberType _memberType = GetCode_MemberType(_codeLine);
                        // An unknown member type means the line does not declare a member.
                        if (_memberType != MemberType.mt_Unknown)
                        {
                            ZallaFen.VBE.VBECodeProcedure _curProcedure = new VBE.VBECodeProcedure(GetCode_ProcName(_codeLine), comp.CodeModule, _moduleCode, _accessibility, _memberType, _codeLine, i);
                            rtrVal.Add(_curProcedure);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AddInHelpers.StoreLastError(ex, _settings.AddInRegistryPath, _settings.AddInProgId, "GetCode_ListAllMembers", _settings.LogFileHandler);
            }
            return rtrVal;

        }
        /// <summary>
        /// Same listing as the other overload, but works on a code module and module text supplied
        /// by the caller; the line indices refer to _moduleCode. The catch is empty: after an
        /// error, the entries added so far are returned without logging.
        /// </summary>
        public static System.Collections.Generic.List<ZallaFen.VBE.VBECodeProcedure> GetCode_ListAllMembers(NetOffice.VBIDEApi.CodeModule _codeModule, string _moduleCode)
        {
            System.Collections.Generic.List<ZallaFen.VBE.VBECodeProcedure> rtrVal = null;
            try
            {
                rtrVal = new System.Collections.Generic.List<ZallaFen.VBE.VBECodeProcedure>();
                string[] _codeLines = StringUtilities.SplitInLines(_moduleCode);
                for (int i = 0; i < _codeLines.Length; i++)
                {
                    string _codeLine = _codeLines[i];

                    MemberAccessibility _accessibility = GetCode_Accessibility(_codeLine);
                    MemberType _memberType = GetCode_MemberType(_codeLine);
                    // An unknown member type means the line does not declare a member.
                    if(_memberType != MemberType.mt_Unknown)
                    {
                        ZallaFen.VBE.VBECodeProcedure _curProcedure = new VBE.VBECodeProcedure(GetCode_ProcName(_codeLine), _codeModule, _moduleCode, _accessibility, _memberType, _codeLine, i);
                        // StartLine is the 0-based index of the declaration line, as in the other
                        // overload. For example, a declaration at index 10 gives StartLine 10. This
                        // overrides whatever the constructor set.
                        _curProcedure.StartLine = i;
                        rtrVal.Add(_curProcedure);
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return rtrVal;
        }

        /// <summary>
        /// Wraps each component of the active project as a VBECodeModule built from the Outlook
        /// application and the component name. Only VBE is tested for null. If reading the active
        /// project's components fails, that is logged and whatever was added is returned.
        /// </summary>
        public static System.Collections.Generic.List<ZallaFen.VBE.VBECodeModule> GetCode_ListAllModules(Setting _settings)
        {
            System.Collections.Generic.List<ZallaFen.VBE.VBECodeModule> rtrVal = new System.Collections.Generic.List<ZallaFen.VBE.VBECodeModule>();
            try
            {
                if (_settings.VBE != null)
                {
                    foreach (NetOffice.VBIDEApi.VBComponent comp in _settings.VBE.ActiveVBProject.VBComponents)
                    {
                        rtrVal.Add(new ZallaFen.VBE.VBECodeModule(_settings.OutlookApplication, comp.Name));
                    }
                }
            }
            catch (Exception ex)
            {
                AddInHelpers.StoreLastError(ex, _settings.AddInRegistryPath, _settings.AddInProgId, "GetCode_ListAllModules", _settings.LogFileHandler);
            }
            return rtrVal;
        }

        /// <summary>
        /// Creates a new module from code text and returns true once it is filled. _modulename is
        /// split by Routines into a component name and an extension. An extension of exactly "bas"
        /// makes a standard module, and any other value makes a class module. Returns false, with
        /// no changes, when a component of that name already exists.
        /// </summary>
        public static bool ImportModuleFromString(Setting _settings, string _modulename, string _code)
        {
            bool rtrVal = false;
            try
            {
                if (_settings.VBE.ActiveVBProject != null)
                {
                    string _componentName = Routines.FileName(_modulename, false);
                    string _extension = Routines.FileExtension(_modulename);
                    if (ModuleExists(_settings, _componentName) == false)
                    {
                        NetOffice.VBIDEApi.VBComponent comp = null;
                        if (_extension == "bas")
                        {
                            comp = _settings.VBE.ActiveVBProject.VBComponents.Add(NetOffice.VBIDEApi.Enums.vbext_ComponentType.vbext_ct_StdModule);
                        }
                        else
                        {
                            comp = _settings.VBE.ActiveVBProject.VBComponents.Add(NetOffice.VBIDEApi.Enums.vbext_ComponentType.vbext_ct_ClassModule);
                        }
                        if (comp != null)
                        {
                            // The rename comes after Add, because Add creates the component under
                            // a default name.
                            comp.Name = _componentName;
                            comp.CodeModule.AddFromString(_code);

                            // After AddFromString, a last line consisting of exactly "()" is read
                            // through Lines(CountOfLines, 1) and removed.
                            if (comp.CodeModule.Lines(comp.CodeModule.CountOfLines, 1) == "()")
                            {
                                comp.CodeModule.DeleteLines(comp.CodeModule.CountOfLines);
                            }
                            rtrVal = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AddInHelpers.StoreLastError(ex, _settings.AddInRegistryPath, _settings.AddInProgId, "ImportModuleFromString: " + _modulename, _settings.LogFileHandler);
            }
            return rtrVal;
        }

        /// <summary>
        /// Returns the names of all references of the active project or, with _broken true, only
        /// those whose IsBroken flag is set. The order follows the References collection.
        /// </summary>
        public static List<string> GetReferences(Setting _settings, bool _broken = false)
        {
            List<string> rtrVal = new List<string>();
            try
            {
                if (_settings.VBE.ActiveVBProject != null)
                {
                    _settings.LogEvent("GetReferences");
                    foreach (NetOffice.VBIDEApi.Reference reference in _settings.VBE.ActiveVBProject.References)
                    {
                        if (_broken == false)
                        {
                            rtrVal.Add(reference.Name);
                        }
                        else
                        {
                            if (reference.IsBroken == true)
                            {
                                rtrVal.Add(reference.Name);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AddInHelpers.StoreLastError(ex, _settings.AddInRegistryPath, _settings.AddInProgId, "GetReferences", _settings.LogFileHandler);
            }
            return rtrVal;
        }
        /// <summary>
        /// Returns true when indexing References by the given name yields a reference. A lookup
        /// that fails is caught, logged with the name, and gives false.
        /// </summary>
        public static bool CheckReference(Setting _settings, string _referenceName)
        {
            bool rtrVal = false;
            try
            {
                if (_settings.VBE.ActiveVBProject != null)
                {
                    _settings.LogEvent("CheckReference");
                    NetOffice.VBIDEApi.Reference reference = _settings.VBE.ActiveVBProject.References[_referenceName];
                    if (reference != null)
                    {
                        rtrVal = true;
                    }
                }
            }
            catch (Exception ex)
            {
                AddInHelpers.StoreLastError(ex, _settings.AddInRegistryPath, _settings.AddInProgId, "CheckReference: " + _referenceName, _settings.LogFileHandler);
            }
            return rtrVal;
        }

        /// <summary>
        /// Adds a type library reference by GUID, passing 0 for both the major and minor version,
        /// and returns true when a Reference comes back. Failures are logged with the GUID.
        /// </summary>
        public static bool AddReference_Guid(Setting _settings, string _referenceGuid)
        {
            bool rtrVal = false;
            try
            {
                if (_settings.VBE.ActiveVBProject != null)
                {
                    _settings.LogEvent("AddReference_Guid");
                    NetOffice.VBIDEApi.Reference reference = _settings.VBE.ActiveVBProject.References.AddFromGuid(_referenceGuid, 0, 0);
                    if (reference != null)
                    {
                        rtrVal = true;
                    }
                }
            }
            catch (Exception ex)
            {
                AddInHelpers.StoreLastError(ex, _settings.AddInRegistryPath, _settings.AddInProgId, "AddReference_Guid: " + _referenceGuid, _settings.LogFileHandler);
            }
            return rtrVal;
        }

        /// <summary>
        /// Adds a reference from a file path, returning true when a Reference comes back.
        /// </summary>
        public static bool AddReference_Path(Setting _settings, string _referencePath)
        {
            bool rtrVal = false;
            try
            {
                if (_settings.VBE.ActiveVBProject != null)
                {
                    _settings.LogEvent("AddReference_Path");
                    // The path is checked first, so a missing file returns false without an error
                    // entry.
                    if (System.IO.File.Exists(_referencePath))
                    {
                        NetOffice.VBIDEApi.Reference reference = _settings.VBE.ActiveVBProject.References.AddFromFile(_referencePath);
                        if (reference != null)
                        {
                            rtrVal = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AddInHelpers.StoreLastError(ex, _settings.AddInRegistryPath, _settings.AddInProgId, "AddReference_Path: " + _referencePath, _settings.LogFileHandler);
            }
            return rtrVal;
        }


        /// <summary>
        /// Returns each component of the active project, each wrapped in a new NetOffice
        /// VBComponent. Each wrapper takes the enumerated proxy as its parent and shares its
        /// underlying COM object.
        /// </summary>
        public static List<NetOffice.VBIDEApi.VBComponent> GetAllModules(Setting _settings)
        {
            List<NetOffice.VBIDEApi.VBComponent> rtrVal = new List<NetOffice.VBIDEApi.VBComponent>();
            try
            {
                if (_settings.VBE != null)
                {
                    foreach (NetOffice.VBIDEApi.VBComponent comp in _settings.VBE.ActiveVBProject.VBComponents)
                    {
                        NetOffice.VBIDEApi.VBComponent newComp = new NetOffice.VBIDEApi.VBComponent(comp, comp.UnderlyingObject);
                        rtrVal.Add(newComp);
                    }
                }
            }
            catch (Exception ex)
            {
                AddInHelpers.StoreLastError(ex, _settings.AddInRegistryPath, _settings.AddInProgId, "GetAllModules", _settings.LogFileHandler);
            }
            return rtrVal;
        }
        /// <summary>
        /// Reports the Saved flag of the named component in the active project. It reaches the
        /// editor through the application overload of GetVBE, so no Setting is needed. Errors are
        /// swallowed, so false covers an unsaved component, a missing editor or component, and any
        /// failure alike.
        /// </summary>
        public static bool GetObjectSavedState(NetOffice.OutlookApi.Application _application, string _objectName)
        {
            bool rtrVal = false;
            try
            {
                NetOffice.VBIDEApi.VBE vbe = GetVBE(_application);
                if (vbe != null)
                {
                    NetOffice.VBIDEApi.VBComponent comp = vbe.ActiveVBProject.VBComponents[_objectName];
                    if (comp != null)
                    {
                        rtrVal = comp.Saved;
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return rtrVal;
        }


    }


}

/*
 * Drives each job of the add-in end to end against the simulated editor and mail host that Host
 * provides. Every test body runs inside Run, gets the host object h, and starts jobs through
 * toolbar tags, context menu tags, hot keys or ribbon callbacks, the way a user does. Results are
 * checked in several places: the forms that open, the request texts the client records, the module
 * code, the mail document, the ini files and the registry. Several tests call h.Start a second
 * time to prove that what one start writes, the next start reads back.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using LorbeLia;
using LorbeLia.Forms;
using NetOffice.OfficeApi;
using NetOffice.VBIDEApi.Enums;
using Xunit;
using static AddInTests.Host;

namespace AddInTests
{
    /// <summary>One test per job of the add-in, driven the way the host and the user drive it.</summary>
    public class JobTests
    {
        /// <summary>
        /// Expected tags of the add-in's own command bar, in their order. Assert.Equal over a
        /// Select compares the sequences element by element, so an extra button and a reordered
        /// button both fail every test that uses this array.
        /// </summary>
        private static readonly string[] BarTags =
        {
            "VBE_BarButton_SDOpenAI_Chat", "VBE_BarButton_Explain_Code", "VBE_BarButton_Complete_Code", "VBE_BarButton_Optimize_Code",
            "VBE_BarButton_VBAModule_Inspector", "VBE_BarButton_Open_CodeWindow", "VBE_BarButton_SDOpenAI_Settings", "VBE_BarButton_Import_VBA_Classes"
        };

        /// <summary>
        /// Connects the add-in once and checks what a start builds. It also checks that a deleted
        /// bar is rebuilt, that the ribbon XML names only real callbacks, and that shutdown writes
        /// the per-user ini.
        /// </summary>
        [Fact]
        public void Start_builds_toolbar_context_menu_and_ribbon_and_saves_on_shutdown() => Run(h =>
        {
            LorbeLia.LorbeLia addIn = h.Connect();

            // Connect alone must leave the settings licensed, although this test writes no licence
            // file.
            Assert.True(addIn.Settings.IsLicensed);
            Assert.Equal(BarTags, h.Vbe.CommandBars[Setting.AddInBarName].Controls.Select(c => c.Tag));
            // Only the three code actions go into the editor's "Code Window" context menu. Each
            // one carries its own tag with the VBE_ContextMenu_ prefix.
            Assert.Equal(new[] { "VBE_ContextMenu_BarButton_Explain_Code", "VBE_ContextMenu_BarButton_Complete_Code", "VBE_ContextMenu_BarButton_Optimize_Code" },
                h.Vbe.CommandBars["Code Window"].Controls.Select(c => c.Tag));
            // The caption is checked as well as the tag, so a translation that falls back to
            // showing the raw tag would fail here.
            Assert.Equal("Code erklären", h.Vbe.CommandBars[Setting.AddInBarName].Controls.Single(c => c.Tag == "VBE_BarButton_Explain_Code").Caption);

            // A bar that is gone comes back when the editor gets active, and the hot keys keep one handler.
            ZallaFen.NetOfficeHelpers.DeleteBar(addIn.Settings, Setting.AddInBarName);
            // Calling CheckVBEGui directly must rebuild the deleted bar with the same tags in the
            // same order.
            addIn.Settings.CheckVBEGui();
            Assert.Equal(BarTags, h.Vbe.CommandBars[Setting.AddInBarName].Controls.Select(c => c.Tag));
            // HotKeyPressed is a non-public static event field of HotKeyManager, so it can only be
            // read through reflection. GetInvocationList then yields every subscribed handler.
            Delegate hotKeyHandlers = (Delegate)typeof(ZallaFen.HotKeyManager).GetField("HotKeyPressed", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            // Exactly one handler may belong to the settings object. Rebuilding the bar must not
            // subscribe again, or each hot key would run its job twice.
            Assert.Single(hotKeyHandlers.GetInvocationList(), d => d.Target == addIn.Settings);

            // Every ribbon button calls a callback of the add-in class; text actions name a prompt.
            XElement[] buttons = XDocument.Parse(addIn.GetCustomUI("Microsoft.Outlook.Mail.Compose")).Descendants().Where(e => e.Name.LocalName == "button").ToArray();
            // Eight buttons are expected. A ninth button, whose callback this loop would not
            // otherwise cover, fails here.
            Assert.Equal(8, buttons.Length);
            foreach (XElement b in buttons)
            {
                // GetMethod with a name and a parameter array searches public methods only and
                // returns null when none matches. Each onAction must therefore name a public
                // method of the add-in class taking a single IRibbonControl.
                Assert.NotNull(typeof(LorbeLia.LorbeLia).GetMethod((string)b.Attribute("onAction"), new[] { typeof(IRibbonControl) }));
                string tag = (string)b.Attribute("tag");
                // When a button has a tag, the tag must be a key of Prompts whose text ends in a
                // colon and a space, because the selected text is appended straight after it. The
                // tag is passed as the failure message; buttons without a tag pass.
                Assert.True(tag == null || SDOpenAI.OpenAIHelpers.Prompts[tag].EndsWith(": "), tag);
            }

            // Both shutdown calls take the custom array by ref, so they need a local variable of
            // type Array; an empty one is enough.
            Array custom = new object[0];
            addIn.OnBeginShutdown(ref custom);
            // OnDisconnection is called after OnBeginShutdown and with the host-shutdown mode.
            addIn.OnDisconnection(Extensibility.ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
            // The per-user ini sits in the add-in path and is named SDOpenAI_ plus the Windows
            // user name. It is read with code page 1252, as the other file checks in these tests
            // are.
            string ini = File.ReadAllText(Path.Combine(Setting.GetAddInPath(), "SDOpenAI_" + Environment.UserName + ".ini"), Encoding.GetEncoding(1252));
            // A written trial start date shows that shutdown saved the settings.
            Assert.Contains("TrailStartDate=", ini);
        }, false);

        [Fact]
        public void Chat_asks_for_a_key_then_opens_with_the_selected_code_and_answers() => Run(h =>
        {
            // With an empty key the chat must refuse before any window opens.
            h.S.OpenAIApiKey = "";
            h.Select("Module1", 3, 8);
            // The refusal text must appear among the texts Dismiss gathers, and no chat form may
            // be left open afterwards.
            Assert.Contains("Bitte hinterlegen Sie zuerst ihren OpenAI Api Key in den Einstellungen", Dismiss(() => h.Click("VBE_BarButton_SDOpenAI_Chat")));
            Assert.Null(AddInHelpers.GetOpenForm("frmOpenAI"));

            h.S.OpenAIApiKey = "sk-test";
            h.Click("VBE_BarButton_SDOpenAI_Chat");
            SDOpenAI.frmOpenAI f = Form<SDOpenAI.frmOpenAI>("frmOpenAI");
            // The history starts with the user's turn, which holds the selected code beginning at
            // the comment line above Total.
            Assert.StartsWith("Sie: ' Sums up the order" + Environment.NewLine + "Public Function Total(price As Double", Ctl<TextBox>(f, "txtHistory").Text);
            Ctl<TextBox>(f, "txtInput").Text = "Hallo, was macht der Code?";
            Ctl<Button>(f, "btnSend").PerformClick();

            // The reply is checked through Pump rather than at once. Its bold markers stay as
            // literal asterisks in the TextBox.
            Assert.True(Pump(() => Ctl<TextBox>(f, "txtHistory").Text.Contains("**Überarbeitet:** Guten Tag, was macht der Code?")));
            // Single proves that one send makes exactly one request to the client.
            string request = f.Client.Requests.Single();
            // The request carries the system text and the selected code, not only the typed
            // question.
            Assert.Contains("Du bist ein sehr freundlicher KI Assistent", request);
            Assert.Contains("Public Function Total(price As Double", request);
        });

        [Fact]
        public void Explain_sends_the_selected_procedure_and_shows_the_answer() => Run(h =>
        {
            h.Select("Module1", 4, 8);
            h.Click("VBE_BarButton_Explain_Code");

            SDOpenAI.frmOpenAI f = Form<SDOpenAI.frmOpenAI>("frmOpenAI");
            // The history is polled until the answer text containing ' geprüft appears in it.
            Assert.True(Pump(() => Ctl<TextBox>(f, "txtHistory").Text.Contains("' geprüft")));
            // The explain prompt is written into the history ahead of the code.
            Assert.Contains("Erkläre mir den folgenden Code: ", Ctl<TextBox>(f, "txtHistory").Text);
            // The code is sent inside a fenced vba block.
            Assert.Contains("```vba", f.Client.Requests.Single());
        });

        /// <summary>
        /// The same flow runs once from the add-in bar and once from the editor's context menu. The
        /// bar argument is null for the tag that sits on the add-in bar.
        /// </summary>
        [Theory]
        [InlineData("VBE_BarButton_Complete_Code", null, "Vervollständige den folgenden VBA Code")]
        [InlineData("VBE_ContextMenu_BarButton_Optimize_Code", "Code Window", "Optimiere den folgenden VBA Code")]
        public void Complete_and_optimise_show_the_answer_for_the_procedure_at_the_cursor(string tag, string bar, string prompt) => Run(h =>
        {
            // Only a cursor line is given. The whole procedure around it is taken, together with
            // its comment.
            h.Select("Module1", 5);
            h.Click(tag, bar);

            frmCodeCompletion f = Completion();
            // Line ends in the code control may be bare LF or CRLF. Turning all of them into LF
            // and then into CRLF makes the comparison independent of which one the control holds.
            Assert.StartsWith("' Sums up the order\r\nPublic Function Total(price As Double, Optional ByVal qty As Long = 1) As Double\r\n    ' geprüft", f.CodeControl.Text.Replace("\r\n", "\n").Replace("\n", "\r\n"));
            // The single request for each tag holds that action's own prompt.
            Assert.Contains(prompt, f.CurrentTask.Client.Requests.Single());
            // The selection the task keeps spans 2 to 7. These are the same bounds the lookup test
            // in RuleTests expects for Module1 around Total.
            Assert.Equal(new[] { 2, 7 }, new[] { f.CurrentTask.CurrentSelection.StartLine, f.CurrentTask.CurrentSelection.EndLine });
            // The progress bar must be hidden once the answer is complete.
            Assert.True(Pump(() => !Ctl<ProgressBar>(f, "progressBar").Visible));
        });

        [Fact]
        public void Complete_with_a_refused_key_shows_the_servers_error() => Run(h =>
        {
            // The server the test talks to answers this key with an HTTP 401 error.
            h.S.OpenAIApiKey = "bad-key";
            h.Select("Module1", 5);
            h.Click("VBE_BarButton_Complete_Code");

            // The add-in shows the error from the worker thread that got the answer.
            string text = AnswerWorkerMessageBox();
            // Both the status code and the server's own message must appear in the box.
            Assert.Contains("401", text);
            Assert.Contains("Incorrect API key", text);
            // The progress bar is hidden again after a failed request too.
            Assert.True(Pump(() => !Ctl<ProgressBar>(Form<frmCodeCompletion>("frmCodeCompletion"), "progressBar").Visible));
        });

        /// <summary>
        /// Two cases. In the first, Total in Module1 is replaced and Greet still follows it. In the
        /// second, GetRate ends the Rates module, so only a line break follows it.
        /// </summary>
        [Theory]
        [InlineData("Module1", 5, "Option Explicit\r\n\r\n\r\n", "\r\n\r\nPrivate Sub Greet()\r\n    MsgBox \"Hallo\"\r\nEnd Sub")]
        [InlineData("Rates", 8, "Option Explicit\r\n\r\nPublic Function GetRate(country As String) As Double\r\n    GetRate = 1.19\r\nEnd Function\r\n\r\n", "\r\n")]
        public void Replace_writes_the_answer_over_the_procedure(string module, int line, string before, string after) => Run(h =>
        {
            h.Select(module, line);
            h.Click("VBE_BarButton_Complete_Code");
            frmCodeCompletion f = Completion();

            // Replacing must not raise any message.
            Assert.Empty(Dismiss(() => Ctl<Button>(f, "btnReplaceCode").PerformClick()));

            string answer = f.CodeControl.Text.Replace("\r\n", "\n").Replace("\n", "\r\n");
            // The answer differs from the old procedure: it contains the added ' geprüft line.
            Assert.Contains("\r\n    ' geprüft\r\n", answer);
            // The module must equal the text before the procedure, then the answer, then the text
            // after it. That proves only the procedure's own lines were overwritten.
            Assert.Equal(before + answer + after, h.Code(module));
            // After the write the component must no longer count as saved.
            Assert.False(h.Vbe.ActiveVBProject.VBComponents[module].Saved);
        });

        [Fact]
        public void Copy_puts_the_answer_on_the_clipboard() => Run(h =>
        {
            // A known text is put on the clipboard first, so a copy that does nothing fails.
            Clipboard.SetText("vorher");
            h.Select("Module1", 11);
            h.Click("VBE_BarButton_Complete_Code");
            frmCodeCompletion f = Completion();

            Ctl<Button>(f, "btnCopyCode").PerformClick();

            Assert.Contains("Private Sub Greet()", Clipboard.GetText());
            // The clipboard must hold the control's text unchanged, line ends included.
            Assert.Equal(f.CodeControl.Text, Clipboard.GetText());
        });

        [Fact]
        public void Code_window_opens_once_without_progress_bar() => Run(h =>
        {
            h.Click("VBE_BarButton_Open_CodeWindow");
            // A second click must reuse the open window rather than create another one.
            h.Click("VBE_BarButton_Open_CodeWindow");

            Assert.Single(Application.OpenForms.Cast<Form>(), x => x.Name == "frmCodeCompletion");
            // A window opened without a task shows no progress bar.
            Assert.False(Ctl<ProgressBar>(Form<frmCodeCompletion>("frmCodeCompletion"), "progressBar").Visible);
        });

        [Fact]
        public void Module_inspector_shows_the_active_module() => Run(h =>
        {
            h.Select("Rates", 4);
            h.Click("VBE_BarButton_VBAModule_Inspector");

            frmObjectProperties f = Form<frmObjectProperties>("frmObjectProperties");
            Pump(() => false, 200);
            // The grid shows a VBECodeModule for the module where the cursor is.
            var module = (ZallaFen.VBE.VBECodeModule)Ctl<PropertyGrid>(f, "propertyGrid").SelectedObject;
            Assert.Equal("Rates", module.ModuleName);
            // The inspector lists the private Secret as well, unlike the completion context
            // checked further down.
            Assert.Equal(new[] { "GetRate", "Secret" }, module.Procedures.Select(p => p.ProcName));
            // The window title ends with the module name.
            Assert.EndsWith(" - Rates", f.Text);
        });

        [Fact]
        public void Import_adds_the_three_vba_files_once() => Run(h =>
        {
            h.Click("VBE_BarButton_Import_VBA_Classes");
            // A second import must add nothing.
            h.Click("VBE_BarButton_Import_VBA_Classes");

            var comps = h.Vbe.ActiveVBProject.VBComponents.ToDictionary(c => c.Name, c => c.Type);
            // Exactly these five components may exist after both imports.
            Assert.Equal(new[] { "Module1", "Rates", "SDOpenAIRequest", "clsOpenAIClient", "clsOpenAIMessage" }, comps.Keys);
            Assert.Equal(vbext_ComponentType.vbext_ct_StdModule, comps["SDOpenAIRequest"]);
            Assert.Equal(vbext_ComponentType.vbext_ct_ClassModule, comps["clsOpenAIClient"]);
            // The standard module holds the resource text unchanged except for trailing
            // whitespace.
            Assert.Equal(LorbeLia.LorbeLia.ReadTextFileFromRessource("SDOpenAIRequest.bas").TrimEnd(), h.Code("SDOpenAIRequest"));
            string cls = h.Code("clsOpenAIClient");
            // The class starts with a disclaimer whose first line begins with an apostrophe and a
            // star and ends with CRLF.
            Assert.Matches(@"^'\*[^\r]*\r\n", cls);
            // The build line carries today's date in short form.
            Assert.Contains("SDOpenAI (Standard Edition) built " + DateTime.Today.ToShortDateString(), cls);
            // The class resource follows the disclaimer and ends the module.
            Assert.EndsWith(LorbeLia.LorbeLia.ReadTextFileFromRessource("clsOpenAIClient.cls").TrimEnd(), cls);
        });

        [Fact]
        public void Settings_are_stored_and_read_again_at_the_next_start() => Run(h =>
        {
            h.Click("VBE_BarButton_SDOpenAI_Settings");
            frmSettings f = Form<frmSettings>("frmSettings");
            // The current key from the settings is shown when the form opens.
            Assert.Equal("sk-test", Ctl<TextBox>(f, "textBoxAPIKey").Text);
            Ctl<TextBox>(f, "textBoxAPIKey").Text = "sk-neu";
            // An umlaut checks that non-ASCII text survives being written and read again.
            Ctl<TextBox>(f, "textBoxAPIOrganisation").Text = "org-ä";
            Ctl<ComboBox>(f, "cmbDefaultEngine").SelectedItem = "gpt-4o";
            Ctl<CheckBox>(f, "checkBoxModuleContext").Checked = true;
            Ctl<CheckBox>(f, "checkBoxShowRibbon").Checked = false;
            // Closing the form is the only step between these edits and the next start, so closing
            // must store the values.
            f.Close();

            // A new start reads the stored values back into a fresh settings object.
            Setting again = h.Start();
            Assert.Equal("sk-neu", again.OpenAIApiKey);
            Assert.Equal("org-ä", again.OpenAIOrganisation);
            Assert.Equal("gpt-4o", again.OpenAIDefaultCodeEngine);
            Assert.True(again.OpenAI_UseCodeContext);
            Assert.False(again.ShowUserRibbon);
            // The licence key is carried over unchanged.
            Assert.Equal(h.S.LicenseKey, again.LicenseKey);
            // LogFileHandler may be null, hence the ?. operator. Disposing it releases the log
            // held by the second settings object.
            again.LogFileHandler?.Dispose();
        });

        [Fact]
        public void Set_as_default_copies_the_users_settings_to_the_shared_ini() => Run(h =>
        {
            // The shared default ini lies in h.Dir under a name without the user suffix.
            string shared = Path.Combine(h.Dir, "SDOpenAI.ini");
            h.Click("VBE_BarButton_SDOpenAI_Settings");
            frmSettings f = Form<frmSettings>("frmSettings");
            Ctl<TextBox>(f, "textBoxAPIKey").Text = "sk-standard";
            Ctl<Button>(f, "btnSetDefault").PerformClick();
            f.Close();

            // After Set default, the shared ini must hold the same text as the user's ini.
            Assert.Equal(File.ReadAllText(h.IniPath), File.ReadAllText(shared));
            // With the user's ini deleted, the next start must fall back to the shared one.
            File.Delete(h.IniPath);
            Setting other = h.Start();
            Assert.Equal(shared, other.IniFileHandler.FilePath);
            Assert.Equal("sk-standard", other.OpenAIApiKey);

            // Saving never overwrites the shared default.
            other.OpenAIApiKey = "sk-privat";
            other.SaveAllSettings();
            Assert.Contains("OpenAIApiKey=sk-standard", File.ReadAllText(shared));
            other.LogFileHandler?.Dispose();
        });

        [Fact]
        public void A_language_file_is_added_edited_and_used() => Run(h =>
        {
            h.Click("VBE_BarButton_SDOpenAI_Settings");
            frmSettings f = Form<frmSettings>("frmSettings");
            ComboBox language = Ctl<ComboBox>(f, "cmbLanguage");
            language.Text = "Deutsch";
            // Adding a language from Deutsch writes copies named Custom_Deutsch_1 and lists that
            // name in the combo box.
            Ctl<Button>(f, "btnAddLanguage").PerformClick();

            Assert.True(File.Exists(Path.Combine(h.Dir, "Custom_Deutsch_1.xml")));
            Assert.Contains("Custom_Deutsch_1", language.Items.Cast<string>());
            // Adding also opens an editor for the new files: the .lng text made of key=value
            // lines, and the ribbon XML.
            frmLanguageFile editor = Form<frmLanguageFile>("frmLanguageFile");
            // Find with true also searches nested controls, so the text boxes are found inside any
            // container.
            TextBox lng = editor.Controls.Find("textBoxLng", true).Cast<TextBox>().Single();
            TextBox xml = editor.Controls.Find("textBoxXml", true).Cast<TextBox>().Single();
            lng.Text = lng.Text.Replace("VBE_BarButton_Explain_Code=Code erklären", "VBE_BarButton_Explain_Code=Erklärung");
            xml.Text = xml.Text.Replace("label=\"Verbessern\"", "label=\"Schöner\"");
            Ctl<Button>(editor, "btnSave").PerformClick();

            // The new language is chosen by its text before closing, so that choice is what gets
            // stored.
            language.Text = "Custom_Deutsch_1";
            f.Close();

            Setting translated = h.Start();
            // LanguageFile points at the .lng file of the chosen language.
            Assert.Equal(Path.Combine(h.Dir, "Custom_Deutsch_1.lng"), translated.LanguageFile);
            // The bar caption now comes from the edited .lng file.
            Assert.Equal("Erklärung", h.Vbe.CommandBars[Setting.AddInBarName].Controls.Single(c => c.Tag == "VBE_BarButton_Explain_Code").Caption);
            // A key that was not edited keeps the text copied from Deutsch, not the given default
            // "x".
            Assert.Equal("Code vervollständigen", translated.Translate("VBE_BarButton_Complete_Code", "x"));
            // The XML edit is saved to disk, written in code page 1252.
            Assert.Contains("label=\"Schöner\"", File.ReadAllText(Path.Combine(h.Dir, "Custom_Deutsch_1.xml"), Encoding.GetEncoding(1252)));

            // A text action takes its prompt from the language file, followed by the selection.
            translated.OpenAIStreamResults = false;
            h.SelectText("Das Angebot ist gut.");
            AddInHelpers.DoOpenAITextAction("TextImprove", translated);
            // The prompt from the language file ends in "verbesserten Text: ", and the selected
            // text follows it directly.
            Assert.Contains("verbesserten Text: Das Angebot ist gut.", translated.OpenAIClient.Requests.Last());
            // Word document content separates paragraphs with \r, hence the \r after the answer.
            Assert.Contains("Antwort. **Überarbeitet:** Das Angebot ist sehr gut.\r", h.Doc.Content.Text);
            translated.LogFileHandler?.Dispose();
        });

        [Fact]
        public void A_first_start_begins_the_30_day_trial_which_the_next_start_continues() => Run(h =>
        {
            // Nothing on disk or in the registry marks an earlier start, so this start begins the
            // trial.
            h.S = h.Start();

            Assert.True(h.S.IsLicensed);
            // The demo key shows the trial end, which is today plus 30 days in short date form.
            Assert.Equal("DEMO - " + DateTime.Today.AddDays(30).ToShortDateString(), h.S.LicenseKey);
            string stored = (string)h.S.IniFileHandler.GetValue("TrailStartDate", "");
            // The start date is stored both in the ini and under TrialKey in the current user's
            // registry, and the two stored values must be equal.
            Assert.Equal(stored, Microsoft.Win32.Registry.CurrentUser.OpenSubKey(TrialKey).GetValue("TrailStartDate"));
            // Decrypting the stored value gives today's date.
            Assert.Equal(DateTime.Today.ToShortDateString(), new ZallaFen.Encryption.SDEncryption().Decrypt(stored));

            h.S.SaveAllSettings();
            Setting next = h.Start();
            Assert.True(next.IsLicensed);
            // The next start reads the same start date, so the key, and with it the end date,
            // stays the same.
            Assert.Equal(h.S.LicenseKey, next.LicenseKey);
            next.LogFileHandler?.Dispose();
        }, false);

        [Theory]
        [InlineData("expired", "DEMO License expired !")]
        [InlineData("undecryptable", "Licensing failed !")]
        [InlineData("wrong check", null)]
        public void An_expired_trial_or_a_bad_licence_file_is_refused(string kind, string message) => Run(h =>
        {
            var enc = new ZallaFen.Encryption.SDEncryption();
            if (kind == "expired")
            {
                // Forty days back lies past the 30-day trial. The ini and the registry are given
                // the same value so that they agree.
                string date = enc.Encrypt(DateTime.Today.AddDays(-40).ToShortDateString());
                File.WriteAllText(h.IniPath, "TrailStartDate=" + date + "\r\n");
                Microsoft.Win32.Registry.CurrentUser.CreateSubKey(TrialKey).SetValue("TrailStartDate", date);
            }
            else
            {
                // A five-line System.liz file: a header line followed by four values. In one case
                // the values cannot be decrypted; in the other they decrypt but do not pass the
                // licence check.
                string[] lines = kind == "undecryptable"
                    ? new[] { "***Firma***", "a2V5", "bm9uc2Vuc2U=", "!!", "x" }
                    : new[] { "***Firma***", enc.Encrypt("100"), enc.Encrypt("1"), enc.Encrypt("3.5"), enc.Encrypt("1799") };
                File.WriteAllLines(Path.Combine(h.Dir, "System.liz"), lines);
            }

            // Start runs inside Dismiss so that the texts it raises are gathered.
            var texts = Dismiss(() => h.S = h.Start());

            Assert.False(h.S.IsLicensed);
            // For a null message, StartsWith("") is true for every text. The expected count of 0
            // therefore demands that no text at all was raised.
            Assert.Equal(message == null ? 0 : 1, texts.Count(t => t.StartsWith(message ?? "")));
            // A key is set so the refusal below comes from the licence, not from a missing key.
            h.S.OpenAIApiKey = "sk-test";
            Assert.Contains("Bitte hinterlegen Sie zuerst ihre Lizenz in den Einstellungen", Dismiss(() => h.Click("VBE_BarButton_Explain_Code")));
            Assert.Null(AddInHelpers.GetOpenForm("frmOpenAI"));
        }, false);

        [Fact]
        public void The_index_built_when_the_editor_gets_active_and_renewed_on_save_gives_completion_its_context() => Run(h =>
        {
            // Window activation needs a window manager.
            Process wm = Process.Start(new ProcessStartInfo("openbox") { UseShellExecute = false, RedirectStandardError = true });
            try
            {
                Pump(() => false, 500);
                // The editor form carries the caption of the VBA editor window. Activating it and
                // then the other form changes which window is active.
                Form other = new Form(), editor = new Form { Text = "Microsoft Visual Basic for Applications" };
                other.Show();
                editor.Show();
                // The editor's main window handle points at the editor form, so activating that
                // form is the editor getting active.
                h.Vbe.MainWindow.HWnd = (int)editor.Handle;
                h.S.StartVBEServices();
                h.S.OpenAI_UseCodeContext = true;
                editor.Activate();
                // Activation must set IsVBEActive and load the index.
                Assert.True(Pump(() => h.S.IsVBEActive && h.S.VBEEnvironment?.IsLoaded == true), "no index after activation");

                NetOffice.VBIDEApi.VBComponent rates = h.Vbe.ActiveVBProject.VBComponents["Rates"];
                rates.CodeModule.DeleteLines(4);
                rates.CodeModule.InsertLines(4, "    GetRate = 1.07");
                rates.Save();
                other.Activate();
                // After focus moves to the other form, the index must hold the saved value.
                Assert.True(Pump(() => h.S.VBEEnvironment.GetModuleByName("Rates")?.GetProcedure("GetRate").ProcCode.Contains("1.07") == true), "index not renewed");
                // A full reload right after a module's reload waits for it.
                h.S.VBEEnvironment.ReloadSingleModule("Rates");
                h.S.VBEEnvironment.ReloadEnvironment();
                // The full reload must also end with IsLoaded.
                Assert.True(Pump(() => h.S.VBEEnvironment.IsLoaded), "no index after a full reload");

                h.Select("Module1", 5);
                h.Click("VBE_BarButton_Complete_Code");
                string request = Completion().CurrentTask.Client.Requests.Single();
                // The completion request carries the indexed code of the procedures that are
                // called. It includes GetRate with its new value but not the private Secret.
                Assert.Contains("Zur Orientierung folgt der Code der Prozeduren", request);
                Assert.Contains("GetRate = 1.07", request);
                Assert.DoesNotContain("Secret = 42", request);
            }
            finally
            {
                // The window manager process is stopped even when an assertion fails.
                wm.Kill();
                wm.WaitForExit();
            }
        });

        [Fact]
        public void A_blocking_text_action_replaces_the_selection() => Run(h =>
        {
            h.S.OpenAIStreamResults = false;
            h.SelectText("Das Angebot ist gut.");

            AddInHelpers.DoOpenAITextAction("TextImprove", h.S);

            // The expected text is the mail with CRLF turned into \r and the sentence replaced by
            // the answer. On the blocking path the stars stay in the text as they are.
            Assert.Equal(Host.Mail.Replace("\r\n", "\r").Replace("Das Angebot ist gut.", "**Überarbeitet:** Das Angebot ist sehr gut."), h.Doc.Content.Text);
            // The request holds the improve prompt followed by the selection.
            Assert.Contains("Verbessere Stil und Verständlichkeit des folgenden Textes und antworte nur mit dem verbesserten Text: Das Angebot ist gut.", h.S.OpenAIClient.Requests.Last());

            // A context separator with nothing before it still sends the prompt and closes the wait window.
            Assert.Contains("Das Angebot ist sehr gut.", h.S.GetOpenAICompletitionTask("||**||Das Angebot ist gut."));
            // No wait form may stay open.
            Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f is ZallaFen.frmWaitForm);
        });

        [Fact]
        public void A_streamed_text_action_grows_in_the_mail_and_turns_stars_into_bold() => Run(h =>
        {
            // Streaming is left at its setting, so this takes the streamed path.
            h.SelectText("danke für die Antwort.");

            AddInHelpers.DoOpenAITextAction("TextCorrection", h.S);

            // At the end the stars are gone, and the label stands in the mail as plain text.
            string expected = Host.Mail.Replace("\r\n", "\r").Replace("danke für die Antwort.", "Überarbeitet: vielen Dank für die Antwort.");
            // The text is final before the bold is set; ScreenUpdating is on again when all is done.
            Assert.True(Pump(() => h.Doc.Content.Text == expected && h.Doc.Application.ScreenUpdating), h.Doc.Content.Text);
            // bold is the label's index in the flat text, and every character of the label must be
            // bold.
            int bold = expected.IndexOf("Überarbeitet:");
            Assert.All(Enumerable.Range(bold, "Überarbeitet:".Length), i => Assert.True(h.Doc.Bold(i)));
            // One past the label is its following space. The character after that space is the
            // first of the answer and must not be bold, and neither is the mail's first character.
            Assert.False(h.Doc.Bold(bold + "Überarbeitet:".Length + 1));
            Assert.False(h.Doc.Bold(0));
            // The label keeps the same font size as the start of the mail.
            Assert.Equal(h.Doc.Size(0), h.Doc.Size(bold));
        });

        [Fact]
        public void The_custom_prompt_of_the_ribbon_is_sent_with_the_selection() => Run(h =>
        {
            LorbeLia.LorbeLia addIn = h.Connect();
            addIn.Settings.OpenAIApiKey = "sk-test";
            addIn.Settings.OpenAIStreamResults = false;
            h.SelectText("Das Angebot ist gut.");

            // The timer ticks on the UI thread. Its ticks can only run while OnCustomPrompt is
            // itself pumping messages, as a modal input box does.
            using (Timer answer = new Timer { Interval = 50 })
            {
                answer.Tick += delegate
                {
                    Form box = AddInHelpers.GetOpenForm("frmInputBoxAddIn");
                    if (box != null)
                    {
                        // The timer is stopped first so a later tick cannot answer a second time.
                        answer.Stop();
                        Ctl<TextBox>(box, "textBoxValue").Text = "Mach daraus eine Frage:";
                        Ctl<Button>(box, "btnOK").PerformClick();
                    }
                };
                answer.Start();
                addIn.OnCustomPrompt(new RibbonControl { Id = "btnCustomPrompt" });
            }

            // The request holds the typed prompt and the selection joined by a space, inside
            // quotes.
            Assert.Contains("\"Mach daraus eine Frage: Das Angebot ist gut.\"", addIn.Settings.OpenAIClient.Requests.Last());
            Assert.Contains("**Überarbeitet:** Das Angebot ist sehr gut.", h.Doc.Content.Text);
        }, false);

        [Theory]
        [InlineData("Shortcut_OpenCodeWindow", "frmCodeCompletion")]
        [InlineData("Shortcut_CompleteCode", "frmCodeCompletion")]
        [InlineData("Shortcut_ExplainCode", "frmOpenAI")]
        [InlineData("Shortcut_OpenAIChat", "frmOpenAI")]
        public void A_hot_key_starts_the_job_it_is_set_for(string shortcut, string form) => Run(h =>
        {
            // Setting the shortcut property through reflection lets one test cover four different
            // settings.
            typeof(Setting).GetProperty(shortcut).SetValue(h.S, "Ctrl+Shift+K");
            h.Select("Module1", 5);

            // A different key with the same modifiers must start nothing.
            h.HotKey(Keys.J, ZallaFen.KeyModifiers.Control | ZallaFen.KeyModifiers.Shift);
            Assert.Empty(Application.OpenForms);

            // The configured key must open the form of its job.
            h.HotKey(Keys.K, ZallaFen.KeyModifiers.Control | ZallaFen.KeyModifiers.Shift);
            Assert.NotNull(Form<Form>(form));
            if (shortcut == "Shortcut_CompleteCode")
            {
                Completion();
            }
        });
    }
}

/*
 * Checks, one at a time, the rules the jobs rest on. These are how the selection and the cursor
 * become code context, how procedures are found together with their leading comments, and how
 * VBECodeAnalyzer and VBECodeModule read VBA text. They also cover how a call is matched in the
 * mapping table, and the helpers for mail text, disclaimers, hot keys, translation and window
 * positions. Tests that need the editor run inside Run on the same Module1 and Rates code the job
 * tests use; the others need no host.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using LorbeLia;
using ZallaFen;
using ZallaFen.VBE;
using Xunit;
using static AddInTests.Host;

namespace AddInTests
{
    /// <summary>The rules the jobs rest on: code context, code analysis, lookups, texts and windows.</summary>
    public class RuleTests
    {
        /// <summary>
        /// The comment line and Total as they stand in Module1. The text serves both as analyzer
        /// input and as the expected procedure code.
        /// </summary>
        private const string TotalCode = "' Sums up the order\r\n" +
            "Public Function Total(price As Double, Optional ByVal qty As Long = 1) As Double\r\n" +
            "    Dim rate As Double\r\n    rate = GetRate(\"DE\")\r\n    Total = Round(price * qty * rate, 2)\r\nEnd Function";

        [Fact]
        public void The_selection_gives_its_whole_lines_and_the_position_its_start() => Run(h =>
        {
            h.Vbe.ActiveVBProject.VBComponents["Module1"].CodeModule.CodePane.SetSelection(5, 5, 6, 9);
            // The pane is also made the active one, since the selection is set on it.
            h.Vbe.ActiveCodePane = h.Vbe.ActiveVBProject.VBComponents["Module1"].CodeModule.CodePane;

            VBECodeSelection sel = NetOfficeHelpers.GetCode_Context(h.S);
            Assert.Equal("    Dim rate As Double\r\n    rate = GetRate(\"DE\")", sel.Code);
            Assert.Equal(new[] { 5, 5, 6, 9 }, new[] { sel.StartLine, sel.StartColumn, sel.EndLine, sel.EndColumn });
            VBECodePosition pos = NetOfficeHelpers.GetCode_Position(h.S);
            // The position is the start of the selection.
            Assert.Equal(new object[] { "Module1", 5, 5 }, new object[] { pos.Modulename, pos.Line, pos.Column });
        });

        /// <summary>
        /// start and end are also used as 0-based indexes into the module's lines with Skip, and -1
        /// means no procedure. With comments false, the comment line above Total is left out. A
        /// cursor on an End line or on a header still gives its procedure. The last case deletes
        /// the two top lines of Rates first, so GetRate starts at 0.
        /// </summary>
        [Theory]
        [InlineData("Module1", 6, true, 2, 7)]
        [InlineData("Module1", 6, false, 3, 7)]
        [InlineData("Module1", 11, true, 9, 11)]
        [InlineData("Rates", 4, true, 2, 4)]
        [InlineData("Module1", 1, true, -1, -1)]
        [InlineData("Module1", 8, true, 2, 7)]
        [InlineData("Module1", 12, true, 9, 11)]
        [InlineData("Rates", 1, true, 0, 2, 2)]
        public void The_procedure_around_a_position_is_found_with_its_comments(string module, int line, bool comments, int start, int end, int deleteTop = 0) => Run(h =>
        {
            if (deleteTop > 0)
            {
                h.Vbe.ActiveVBProject.VBComponents[module].CodeModule.DeleteLines(1, deleteTop);
            }
            VBECodeSelection sel = NetOfficeHelpers.GetCode_Context(h.S, new VBECodePosition { Modulename = module, Line = line }, comments);

            if (start < 0)
            {
                Assert.Null(sel);
                return;
            }
            string[] lines = StringUtilities.SplitInLines(h.Code(module));
            Assert.Equal(new[] { start, end }, new[] { sel.StartLine, sel.EndLine });
            // The code is exactly those lines joined by CRLF, and EndColumn is the length of the
            // last line.
            Assert.Equal(string.Join("\r\n", lines.Skip(start).Take(end - start + 1)), sel.Code);
            Assert.Equal(lines[end].Length, sel.EndColumn);
        });

        [Fact]
        public void The_main_menu_bar_is_found_in_an_english_editor() => Run(h =>
        {
            NetOffice.OfficeApi.CommandBarControls menu = h.Vbe.CommandBars["Menu Bar"].Controls;
            menu.Add(NetOffice.OfficeApi.Enums.MsoControlType.msoControlButton).Tag = "Extras";
            // Two controls share the tag Extras, a button and a popup, and each lookup must find
            // its own kind.
            menu.Add(NetOffice.OfficeApi.Enums.MsoControlType.msoControlPopup).Tag = "Extras";

            Assert.Equal("Menu Bar", NetOfficeHelpers.GetMainBar(h.S).Name);
            Assert.NotNull(NetOfficeHelpers.GetMainBarButton(h.S, "Extras"));
            Assert.NotNull(NetOfficeHelpers.GetMainBarPopup(h.S, "Extras"));
            NetOfficeHelpers.DeleteControl(h.S, "Extras");
            // After DeleteControl the popup is gone.
            Assert.Null(NetOfficeHelpers.GetMainBarPopup(h.S, "Extras"));
        });

        [Fact]
        public void The_analyzer_reads_signature_variables_calls_and_comments()
        {
            VBECodeProcedureSignature sig = VBECodeAnalyzer.ExtractFunctionSignature(TotalCode);
            // ToString gives the name followed by each parameter with its type. For qty, the
            // Optional flag and the default 1 are kept.
            Assert.Equal("Total: price (Double), qty (Long)", sig.ToString());
            Assert.Equal("Double", sig.ReturnType);
            Assert.True(sig.Parameters[1].IsOptional);
            Assert.Equal("1", sig.Parameters[1].DefaultValue);
            Assert.Equal("ByVal", sig.Parameters[0].ReferenceType);

            List<VBEParameter> vars = VBECodeAnalyzer.ExtractVariables(TotalCode);
            // Only the local Dim counts as a variable; parameters do not.
            Assert.Equal("rate (Double)", vars.Single().ToString());

            List<VBECallFunction> calls = VBECodeAnalyzer.ExtractFunctionCalls(TotalCode, sig, vars);
            // Argument types come from parameters and variables where they are known. A literal or
            // an expression shows Unknown.
            Assert.Equal(new[] { "GetRate Unknown (String)", "Round price (Double), Unknown (Unknown)" }, calls.Select(c => c.ToString()));

            // The second sample has a Dim with two variables, a call split over a continuation
            // line, and a Call statement. The assignment x = Foo(...) yields Foo, not x.
            const string sub = "Sub S(i As Long)\r\n    Dim idx As String\r\n    Dim n As Long, m As Long\r\n    n = Len(idx)\r\n    x = Foo(i, _\r\n        n)\r\n    Call Bar(n)\r\nEnd Sub";
            sig = VBECodeAnalyzer.ExtractFunctionSignature(sub);
            Assert.Equal("S: i (Long)", sig.ToString());
            calls = VBECodeAnalyzer.ExtractFunctionCalls(sub, sig, VBECodeAnalyzer.ExtractVariables(sub));
            Assert.Equal(new[] { "Len", "Foo", "Bar" }, calls.Select(c => c.FunctionName));
            // idx takes its String type from its Dim.
            Assert.Equal("Len idx (String)", calls[0].ToString());

            Assert.Equal(new[] { "' Sums up the order" }, VBECodeAnalyzer.ExtractComments(TotalCode));
            // A Sub reports None as its return type.
            Assert.Equal("None", VBECodeAnalyzer.ExtractFunctionSignature("Private Sub Greet()").ReturnType);
        }

        [Fact]
        public void A_module_lists_its_procedures_with_their_code() => Run(h =>
        {
            VBECodeModule module = new VBECodeModule(h.S.OutlookApplication, "Module1");

            Assert.True(module.IsValid);
            Assert.True(module.IsSaved);
            VBECodeProcedure total = module.GetProcedure("Total");
            Assert.Equal(MemberAccessibility.ma_Public, total.Accessibility);
            Assert.Equal(MemberType.mt_Function, total.MemberType);
            // ProcCode starts at the header, without the comment above it, and ends with CRLF.
            Assert.Equal(TotalCode.Substring(TotalCode.IndexOf("Public")) + "\r\n", total.ProcCode);
            Assert.Equal(new[] { "GetRate", "Round" }, total.CallFunctions.Select(c => c.FunctionName));
            VBECodeProcedure greet = module.GetProcedure("Greet");
            Assert.Equal(MemberAccessibility.ma_Private, greet.Accessibility);
            Assert.Equal("Private Sub Greet()\r\n    MsgBox \"Hallo\"\r\nEnd Sub\r\n", greet.ProcCode);
            // Secret lives in Rates, so Module1 does not have it.
            Assert.Null(module.GetProcedure("Secret"));

            // A module given later replaces the one loaded by name, also after a failed lookup or without an application.
            NetOffice.VBIDEApi.CodeModule rates = h.Vbe.ActiveVBProject.VBComponents["Rates"].CodeModule;
            // Three modules: the one already loaded, one whose name was not found, and one without
            // an application. FillProcedures with Rates must leave all three the same.
            foreach (VBECodeModule other in new[] { module, new VBECodeModule(h.S.OutlookApplication, "Nope"), new VBECodeModule(null, "Nope") })
            {
                other.FillProcedures(rates);
                Assert.True(other.IsSaved);
                Assert.Equal(new[] { "GetRate", "Secret" }, other.Procedures.Select(p => p.ProcName));
                Assert.StartsWith("Option Explicit\r\n\r\nPublic Function GetRate", other.ModuleCode);
            }
        });

        [Fact]
        public void A_procedure_reads_from_its_header_to_its_End_line_wherever_it_stands() => Run(h =>
        {
            NetOffice.VBIDEApi.CodeModule code = h.Vbe.ActiveVBProject.VBComponents.Add(NetOffice.VBIDEApi.Enums.vbext_ComponentType.vbext_ct_ClassModule).CodeModule;
            // P's End Property is indented and still ends the procedure.
            code.InsertLines(1, "Sub A()\r\nEnd Sub\r\nFunction B()\r\n    B = 1\r\nEnd Function\r\nProperty Get P() As Long\r\n    End Property");
            VBECodeModule module = new VBECodeModule(h.S.OutlookApplication, code.Name);

            Assert.Equal("Sub A()\r\nEnd Sub\r\n", module.GetProcedure("A").ProcCode);
            Assert.Equal("Function B()\r\n    B = 1\r\nEnd Function\r\n", module.GetProcedure("B").ProcCode);
            VBECodeSelection sel = module.GetProcedure("P").GetCodeSelection();
            // The end column 16 is the length of "    End Property": 4 spaces plus 12 characters.
            Assert.Equal(new[] { 6, 16 }, new[] { sel.EndLine, sel.EndColumn });
            Assert.Equal(6, new VBECodeProcedure("P", code, "", MemberAccessibility.ma_Unknown, MemberType.mt_PropertyGetter, "Property Get P() As Long", 5).ProcBodyStartLine);
        });

        /// <summary>
        /// Greet is found only from Module1, and Secret never from Module1. GetRate is found from
        /// Module1 in Rates. An empty module name finds only public procedures.
        /// </summary>
        [Theory]
        [InlineData("Greet", "Module1", "Module1")]
        [InlineData("Greet", "Rates", null)]
        [InlineData("Secret", "Module1", null)]
        [InlineData("GetRate", "Module1", "Rates")]
        [InlineData("Total", "", "Module1")]
        [InlineData("Greet", "", null)]
        public void A_call_finds_private_procedures_only_in_its_own_module(string proc, string module, string found)
        {
            DataTable table = new DataTable();
            table.Columns.Add("ModuleName", typeof(string));
            table.Columns.Add("ProcedureName", typeof(string));
            table.Columns.Add("IsPublic", typeof(bool));
            table.Rows.Add("Module1", "Total", true);
            table.Rows.Add("Module1", "Greet", false);
            table.Rows.Add("Rates", "GetRate", true);
            table.Rows.Add("Rates", "Secret", false);

            // GetWhere_MappingTable returns a filter expression for DataTable.Select over the
            // ModuleName, ProcedureName and IsPublic columns.
            DataRow[] rows = table.Select(AddInHelpers.GetWhere_MappingTable(proc, module));

            Assert.Equal(found, rows.Select(r => (string)r["ModuleName"]).SingleOrDefault());
        }

        [Fact]
        public void The_mail_context_drops_repeated_sentences_and_lines_empty_lines_quotes_and_colons()
        {
            string nl = Environment.NewLine;
            string text = AddInHelpers.PrepareMessage("Termin morgen. Bitte bestätigen. Termin morgen." + nl + nl + "Gruß: \"Anna\"" + nl + "Anna Muster" + nl + "Anna Muster");

            // "Termin morgen" occurs twice and is removed both times, which leaves the bare
            // periods. The empty line, the colon and the quotes are dropped, and the repeated name
            // line is kept once.
            Assert.Equal(". Bitte bestätigen. ." + nl + "Gruß Anna", text);
            // Null input gives an empty string.
            Assert.Equal("", AddInHelpers.PrepareMessage(null));
        }

        [Fact]
        public void The_disclaimer_gets_the_build_line_and_no_disclaimer_leaves_the_code()
        {
            Setting s = new Setting { AddInName = "SDOpenAI" };

            string[] lines = StringUtilities.SplitInLines(AddInHelpers.AddDisclaimerInformation("'***\r\n'* {BuildInformation}\r\n'***", "Sub A()\r\nEnd Sub", s));

            string build = "'* " + "SDOpenAI (Standard Edition) built " + DateTime.Today.ToShortDateString();
            Assert.Equal(new[] { "'***", build.PadRight(76) + "*", "'***", "Sub A()", "End Sub" }, lines);
            // An empty disclaimer leaves the code unchanged.
            Assert.Equal("Sub A()", AddInHelpers.AddDisclaimerInformation("", "Sub A()", s));
        }

        [Fact]
        public void The_hot_key_list_follows_the_shortcuts_and_stops_at_a_bad_one()
        {
            Setting s = new Setting();
            // Shortcut text may be written in lower case; ctrl+shift+k comes back as Ctrl+Shift+K.
            s.Shortcut_CompleteCode = "ctrl+shift+k";
            s.Shortcut_OpenAIChat = "Alt+F5";
            s.Shortcut_CopyCode = "Ctrl+Shift+1";

            s.RefillHotKeyList();

            // CopyCode has an empty button tag, so its entry ends in a bare space.
            Assert.Equal(new[] { "Ctrl+Shift+K VBE_BarButton_Complete_Code", "Alt+F5 VBE_BarButton_SDOpenAI_Chat", "Ctrl+Shift+1 " },
                s.HotKeyList.Select(k => k.ToString() + " " + k.ButtonTag));

            s.Shortcut_OptimizeCode = "Ctrl+Nix";
            s.RefillHotKeyList();
            // A shortcut that cannot be parsed ends the refill, and only the entries read before
            // it remain. Here that is only Ctrl+Shift+K, so OptimizeCode is read after
            // CompleteCode and before the chat.
            Assert.Equal(new[] { "Ctrl+Shift+K" }, s.HotKeyList.Select(k => k.ToString()));
        }

        [Fact]
        public void Translate_reads_the_language_file_once_and_falls_back_to_the_default() => Run(h =>
        {
            Control button = new Button { Name = "btnGo", Text = "Los" };
            Form form = new Form { Name = "frmX" };
            form.Controls.Add(button);
            // With no language file set, the given default comes back.
            Assert.Equal("Standard", h.S.Translate("Gruss", "Standard"));

            string lng = Path.Combine(h.Dir, "Test.lng");
            // Lines starting with ";" are comments, and an empty value counts as missing. A
            // control's key is its form name, an underscore and its control name.
            File.WriteAllText(lng, "; Test\r\nGruss=Grüße\r\nLeer=\r\nfrmX_btnGo=Start\r\n", Encoding.GetEncoding(1252));
            h.S.LanguageFile = lng;
            Assert.Equal("Grüße", h.S.Translate("Gruss", "Standard"));
            Assert.Equal("Standard", h.S.Translate("Leer", "Standard"));
            h.S.Translate(button);
            Assert.Equal("Start", button.Text);

            h.S.LanguageFile = Path.Combine(h.Dir, "Andere.lng");
            // Pointing LanguageFile at another path still gives the first file's text, so the file
            // is read only once.
            Assert.Equal("Grüße", h.S.Translate("Gruss", "Standard"));
            form.Dispose();
        });

        /// <summary>
        /// The stored text is top:left:width:height. A zero or negative part keeps the current top
        /// 7 and left 9 but still applies the size. Two parts set only the position. "Maximized"
        /// maximizes the window.
        /// </summary>
        [Theory]
        [InlineData("100:200:800:600", 100, 200, 800, 600, false)]
        [InlineData("0:-5:640:480", 7, 9, 640, 480, false)]
        [InlineData("110:220", 110, 220, 300, 300, false)]
        [InlineData("Maximized", 7, 9, 300, 300, true)]
        public void A_window_comes_back_where_it_was(string stored, int top, int left, int width, int height, bool maximized) => Run(h =>
        {
            // Rectangle takes x, y, width and height, so the form starts at left 9 and top 7.
            using (Form f = new Form { Name = "frmPos", Bounds = new Rectangle(9, 7, 300, 300) })
            {
                // The position is stored under the form's name.
                h.S.WinIniFileHandler.SetValue("frmPos", stored);

                h.S.RestoreFormPosition(f);

                Assert.Equal(maximized, f.WindowState == FormWindowState.Maximized);
                if (!maximized)
                {
                    Assert.Equal(new[] { top, left, width, height }, new[] { f.Top, f.Left, f.Width, f.Height });
                    // StartPosition becomes Manual so that the restored bounds hold when the form
                    // is shown.
                    Assert.Equal(FormStartPosition.Manual, f.StartPosition);
                }
            }
        });
    }
}

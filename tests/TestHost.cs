/*
 * Test harness that runs each add-in test on one shared STA thread. Each test gets a fresh
 * temporary folder, an Outlook application object holding two VBA modules and a mail, and
 * optionally a started Setting. The static constructor starts a local chat server on a free
 * loopback port and the consuming thread. Run queues the test body, waits for it and rethrows its
 * failure. The helpers select code or text, click buttons, press hot keys, pump messages, find
 * forms and answer message boxes. Dispose closes every form, stops the services of both possible
 * Settings and removes the registry key and files.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using NetOffice.OfficeApi;
using NetOffice.OfficeApi.Enums;
using NetOffice.VBIDEApi;
using LorbeLia;
using Xunit;

// Parallel WinForms tests crash Mono.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AddInTests
{
    /// <summary>
    /// One add-in session: the host's stand-in Outlook (a module, a class and a mail), a Setting
    /// started as LorbeLia.OnConnection/OnStartupComplete start it, in a temporary add-in folder,
    /// against the stand-in OpenAI server. Every test body runs on one STA thread that owns all forms.
    /// </summary>
    public sealed class Host : IDisposable
    {
        /// <summary>
        /// VBA text written to Module1.bas: a public Total that calls GetRate from Rates, and a
        /// private Greet, so the module has both a public and a private member.
        /// </summary>
        public const string Module1 = "Option Explicit\r\n\r\n' Sums up the order\r\n" +
            "Public Function Total(price As Double, Optional ByVal qty As Long = 1) As Double\r\n" +
            "    Dim rate As Double\r\n    rate = GetRate(\"DE\")\r\n    Total = Round(price * qty * rate, 2)\r\nEnd Function\r\n\r\n" +
            "Private Sub Greet()\r\n    MsgBox \"Hallo\"\r\nEnd Sub\r\n";
        /// <summary>
        /// Written to Rates.cls; like Module1 it pairs a public function with a private one.
        /// </summary>
        public const string Rates = "Option Explicit\r\n\r\nPublic Function GetRate(country As String) As Double\r\n    GetRate = 1.19\r\nEnd Function\r\n\r\n" +
            "Private Function Secret() As Long\r\n    Secret = 42\r\nEnd Function\r\n";
        /// <summary>
        /// Mail body with CRLF line breaks; SelectText searches this text through the document's
        /// Content.Text.
        /// </summary>
        public const string Mail = "Hallo Herr Maier,\r\n\r\ndanke für die Antwort. Das Angebot ist gut.\r\n\r\nGruß\r\nAnna";
        /// <summary>
        /// Registry path under HKEY_CURRENT_USER, built from the add-in's registry key and ProgId;
        /// ClearTrial removes its whole tree so each session starts with no trial state.
        /// </summary>
        public static readonly string TrialKey = LorbeLia.LorbeLia._addinRegistryKey + LorbeLia.LorbeLia._progId;

        /// <summary>
        /// Reads a message box's text through a non-public nested form type of MessageBox and its
        /// private text field; Dismiss and AnswerWorkerMessageBox depend on it.
        /// </summary>
        private static readonly FieldInfo MessageText = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic).GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
        /// <summary>
        /// Queue of test bodies; the one UI thread drains it in order, so tests never overlap.
        /// </summary>
        private static readonly BlockingCollection<Action> _work = new BlockingCollection<Action>();
        private static readonly OpenAIServer.ChatServer _server;

        /// <summary>
        /// Unique per host: the temp path plus a GUID in "N" form (32 hex digits, no hyphens).
        /// </summary>
        public readonly string Dir;
        public readonly NetOffice.OutlookApi.Application App;
        /// <summary>
        /// Null when Run is called with start false; HotKey invokes its handler on this field, so
        /// it needs a started Setting.
        /// </summary>
        public Setting S;
        /// <summary>
        /// Set only by Connect; Dispose then also stops this instance's Settings and deletes the
        /// add-in files.
        /// </summary>
        private LorbeLia.LorbeLia _addIn;

        static Host()
        {
            // Binding to port 0 lets the OS pick a free port; the probe is stopped so the chat
            // server can take that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _server = new OpenAIServer.ChatServer(port);
            _server.Start();
            Environment.SetEnvironmentVariable("OPENAI_BASE_URL", "http://127.0.0.1:" + port + "/v1");

            // GetConsumingEnumerable blocks until work is queued; a background thread does not
            // keep the process alive at exit.
            Thread ui = new Thread(() => { foreach (Action a in _work.GetConsumingEnumerable()) a(); });
            ui.IsBackground = true;
            // The apartment state must be set before Start, or SetApartmentState throws.
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
        }

        private Host(bool start)
        {
            Dir = Path.Combine(Path.GetTempPath(), "lorbelia-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Dir);
            File.WriteAllText(Path.Combine(Dir, "Module1.bas"), Module1);
            File.WriteAllText(Path.Combine(Dir, "Rates.cls"), Rates);
            App = OutlookHost.StandInOutlook.Create(new[] { Path.Combine(Dir, "Module1.bas"), Path.Combine(Dir, "Rates.cls") }, Mail);
            // Removes any trial key left by an earlier session before the Setting loads its
            // license.
            ClearTrial();
            if (start)
            {
                S = Start();
                S.OpenAIApiKey = "sk-test";
            }
        }

        /// <summary>Runs body with a new host on the UI thread and cleans up after it.</summary>
        public static void Run(Action<Host> body, bool start = true)
        {
            Exception error = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            _work.Add(() =>
            {
                try
                {
                    // The host is created and disposed on the UI thread, so its forms and COM
                    // objects all belong to that thread.
                    using (Host h = new Host(start))
                    {
                        body(h);
                    }
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                finally
                {
                    done.Set();
                }
            });
            // A body stuck in a modal loop never sets done; after two minutes the caller fails
            // instead of waiting forever.
            if (!done.Wait(TimeSpan.FromMinutes(2)))
            {
                throw new TimeoutException("The UI thread hangs (a modal window?).");
            }
            if (error != null)
            {
                // Rethrows with the original stack trace, so the test reports where the body
                // failed, not this line.
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        /// <summary>A Setting started in the temporary folder as OnConnection and OnStartupComplete do.</summary>
        public Setting Start()
        {
            Setting s = new Setting();
            // The path must be set before InitSettings so the settings and license files go into
            // Dir.
            s.AddInPath = Dir;
            s.OutlookApplication = new NetOffice.OutlookApi.Application(null, App);
            s.InitSettings();
            s.LoadLicense();
            // The GUI is built only when a VBA project exists, as at add-in startup.
            if (s.HasVBProject())
            {
                s.SetupGui();
            }
            return s;
        }

        /// <summary>The add-in class itself, connected to the stand-in Outlook (its files go beside LorbeLia.dll).</summary>
        public LorbeLia.LorbeLia Connect()
        {
            // Files left in the real add-in folder by an earlier session would otherwise be loaded
            // by OnConnection.
            DeleteAddInFiles();
            LorbeLia.LorbeLia addIn = new LorbeLia.LorbeLia();
            // OnConnection and OnStartupComplete take the custom array by ref, so one empty array
            // is passed to both.
            Array custom = new object[0];
            addIn.OnConnection(App, Extensibility.ext_ConnectMode.ext_cm_Startup, null, ref custom);
            addIn.OnStartupComplete(ref custom);
            _addIn = addIn;
            return addIn;
        }

        public VBE Vbe { get { return OutlookHost.StandInOutlook.GetVBE(App); } }
        public NetOffice.WordApi.Document Doc { get { return OutlookHost.StandInOutlook.GetDocument(App); } }
        /// <summary>
        /// For user name "tester" this gives Dir\SDOpenAI_tester.ini.
        /// </summary>
        public string IniPath { get { return Path.Combine(Dir, "SDOpenAI_" + Environment.UserName + ".ini"); } }

        public static void ClearTrial()
        {
            // With false as the second argument, a missing key is not an error, so this can run
            // before and after every test.
            Registry.CurrentUser.DeleteSubKeyTree(TrialKey, false);
        }

        public static void DeleteAddInFiles()
        {
            foreach (string pattern in new[] { "SDOpenAI*.ini", "SDOpenAILog*.txt", "*.lng", "System.liz" })
            {
                // Searches the folder Setting.GetAddInPath returns, not Dir; that is where Connect
                // lets the add-in write.
                foreach (string f in Directory.GetFiles(Setting.GetAddInPath(), pattern))
                {
                    File.Delete(f);
                }
            }
        }

        /// <summary>Puts the cursor (or a selection of whole lines) into a module's code pane and makes it active.</summary>
        public void Select(string module, int line, int endLine = 0)
        {
            CodePane pane = Vbe.ActiveVBProject.VBComponents[module].CodeModule.CodePane;
            Vbe.ActiveCodePane = pane;
            pane.SetSelection(line, 1, endLine > 0 ? endLine : line, 1);
        }

        /// <summary>Selects a part of the mail's text.</summary>
        public void SelectText(string text)
        {
            // Takes the first match only; its character offset is used as the start of the
            // document range, e.g. 10 with length 5 gives SetRange(10, 15).
            int start = Doc.Content.Text.IndexOf(text);
            Assert.True(start >= 0, "not in the mail: " + text);
            Doc.Application.Selection.SetRange(start, start + text.Length);
        }

        public string Code(string module)
        {
            CodeModule cm = Vbe.ActiveVBProject.VBComponents[module].CodeModule;
            // Reads every line from 1 to CountOfLines as one string.
            return cm.Lines(1, cm.CountOfLines);
        }

        /// <summary>Clicks a button of the add-in's toolbar (or of another command bar) as a user does.</summary>
        public void Click(string tag, string bar = null)
        {
            // Finds the button by its tag on the add-in's own bar unless another bar name is
            // given.
            CommandBarControl c = Vbe.CommandBars[bar ?? Setting.AddInBarName].FindControl(MsoControlType.msoControlButton, Type.Missing, tag);
            Assert.True(c != null, "no button " + tag);
            // Executing the wrapped button runs the same click handler a user's click does.
            new CommandBarButton(c, c.UnderlyingObject).Execute();
        }

        /// <summary>Presses a hot key as HotKeyManager reports it.</summary>
        public void HotKey(Keys key, ZallaFen.KeyModifiers modifiers)
        {
            // Calls the private handler directly with a null sender, so no real key press or
            // system hot key is needed.
            typeof(Setting).GetMethod("HotKeyManager_OnHotKeyPressed", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(S, new object[] { null, new ZallaFen.HotKeyEventArgs(key, modifiers) });
        }

        /// <summary>Processes window messages until the condition holds or the time is up.</summary>
        public static bool Pump(Func<bool> until, int ms = 20000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (true)
            {
                // Messages are processed before the first check, so even ms = 0 runs one round; a
                // timeout returns false instead of throwing.
                Application.DoEvents();
                if (until())
                {
                    return true;
                }
                if (DateTime.Now > end)
                {
                    return false;
                }
                Thread.Sleep(10);
            }
        }

        public static T Form<T>(string name) where T : Form
        {
            Form f = AddInHelpers.GetOpenForm(name);
            Assert.True(f != null, name + " is not open");
            return (T)f;
        }

        public static T Ctl<T>(Control parent, string name) where T : Control
        {
            // Searches all child levels; Single throws when no control or more than one carries
            // the name.
            return (T)parent.Controls.Find(name, true).Single();
        }

        /// <summary>The completion window once its answer has arrived.</summary>
        public static LorbeLia.Forms.frmCodeCompletion Completion()
        {
            LorbeLia.Forms.frmCodeCompletion f = Form<LorbeLia.Forms.frmCodeCompletion>("frmCodeCompletion");
            // The window counts as answered only when a task is set and the code box has text;
            // otherwise the test fails after the default 20 seconds.
            Assert.True(Pump(() => f.CurrentTask != null && f.CodeControl.Text.Length > 0), "no answer in the code window");
            return f;
        }

        /// <summary>Runs action while a timer answers every message box with "No"; returns their texts
        /// (waiting up to wait ms for the first one).</summary>
        public static List<string> Dismiss(Action action, int wait = 200)
        {
            List<string> texts = new List<string>();
            // A WinForms timer ticks on this thread only while messages are pumped; a modal
            // message box runs its own loop, so the timer still fires while action waits in
            // MessageBox.Show.
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                timer.Tick += delegate
                {
                    // ToList copies the list first, because closing a form removes it from
                    // OpenForms during the loop.
                    foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                    {
                        texts.Add((string)MessageText.GetValue(f));
                        f.DialogResult = DialogResult.No;
                        f.Close();
                    }
                };
                timer.Start();
                action();
                // Returns as soon as one text has been collected; if no box appears within wait ms
                // the list stays empty.
                Pump(() => texts.Count > 0, wait);
            }
            return texts;
        }

        /// <summary>Waits, without pumping this thread, for a message box that a worker thread shows,
        /// answers it on that thread and returns its text.</summary>
        public static string AnswerWorkerMessageBox()
        {
            Form box = null;
            // The box runs on a worker thread, whose changes to OpenForms can break this
            // enumeration with InvalidOperationException; the poll then just tries again.
            SpinWait.SpinUntil(() =>
            {
                try
                {
                    // A created handle is required so BeginInvoke below has a window to post to.
                    box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm" && f.IsHandleCreated);
                }
                catch (InvalidOperationException)
                {
                }
                return box != null;
            }, 10000);
            Assert.True(box != null, "no message box");
            string text = (string)MessageText.GetValue(box);
            // Closing must happen on the thread that owns the box, so it is posted there rather
            // than done here.
            box.BeginInvoke((MethodInvoker)delegate { box.DialogResult = DialogResult.No; box.Close(); });
            Assert.True(SpinWait.SpinUntil(() => !box.Visible, 10000));
            return text;
        }

        public void Dispose()
        {
            // Lets pending messages and timer ticks finish for 100 ms before the forms are closed.
            Pump(() => false, 100);
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
            {
                f.Close();
                f.Dispose();
            }
            // Covers the Setting from Start and the one inside a connected add-in; either may be
            // null.
            foreach (Setting s in new[] { S, _addIn?.Settings }.Where(x => x != null))
            {
                s.StopVBEServices();
                s.LogFileHandler?.Dispose();
                s.LogFileHandler = null;
            }
            if (_addIn != null)
            {
                // Only Connect writes to the real add-in folder, so only then are those files
                // removed.
                DeleteAddInFiles();
            }
            ClearTrial();
            // Deletes the temporary folder and everything in it.
            Directory.Delete(Dir, true);
        }
    }

    /// <summary>What the host hands to a ribbon callback.</summary>
    public class RibbonControl : IRibbonControl
    {
        public string Id { get; set; }
        public string Tag { get; set; }
        public object Context { get; set; }
    }
}

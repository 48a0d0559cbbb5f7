// Host example, standing in for Outlook loading the add-in: builds the stand-in Outlook, connects the add-in, shows its windows.
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Extensibility;

namespace OutlookHost
{
    /// <summary>
    /// Does Outlook's part of loading the add-in: OutlookHost.exe Module1.bas Rechnung.cls mail.txt
    /// (.bas/.cls files become the VBA project, a .txt file the open mail's body).
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            string mailFile = args.FirstOrDefault(a => Path.GetExtension(a).ToLowerInvariant() == ".txt");
            NetOffice.OutlookApi.Application app = StandInOutlook.Create(args.Where(a => a != mailFile), mailFile == null ? "" : File.ReadAllText(mailFile));

            VbeWindow vbeWindow = new VbeWindow(app.VBE);
            IntPtr vbeHandle = vbeWindow.Handle; // the add-in hooks the editor's window handle at startup

            LorbeLia.LorbeLia addIn = new LorbeLia.LorbeLia();
            Array custom = new object[0];
            addIn.OnConnection(app, ext_ConnectMode.ext_cm_Startup, null, ref custom);
            addIn.OnStartupComplete(ref custom);

            new MailWindow(StandInOutlook.GetDocument(app), addIn, app.Inspector).Show();
            vbeWindow.RefreshAll();
            // Enter in the terminal closes the host as Outlook closes: the add-in is shut down and saves its settings.
            new System.Threading.Thread(() => { if (Console.ReadLine() != null) vbeWindow.BeginInvoke(new Action(Application.Exit)); }) { IsBackground = true }.Start();
            Application.Run(vbeWindow);

            addIn.OnBeginShutdown(ref custom);
            addIn.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
        }
    }
}

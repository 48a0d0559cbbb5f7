using System;
using System.Windows.Forms;
using Microsoft.Win32;

namespace ZallaFen
{
    public static class RoutinesWin32
    {
        public static string WindowsUserName
        {
            get { return Environment.UserName; }
        }

        public static class Window
        {
            /// <summary>
            /// Brings a form of this program to the front; other handles are ignored.
            /// </summary>
            public static void Activate(IntPtr handle)
            {
                Form frm = Control.FromHandle(handle) as Form;

                if (frm != null)
                {
                    if (frm.WindowState == FormWindowState.Minimized)
                    {
                        frm.WindowState = FormWindowState.Normal;
                    }

                    frm.BringToFront();
                    frm.Activate();
                }
            }
        }

        public static class OSInfo
        {
            /// <summary>
            /// True when the registry names the installation a server; false when it does not or
            /// when the key is absent (e.g. outside Windows).
            /// </summary>
            public static bool IsWindowsServer()
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
                {
                    if (key == null)
                    {
                        return false;
                    }

                    string text = DataHandler.CString(key.GetValue("InstallationType", "")) + " " + DataHandler.CString(key.GetValue("ProductName", ""));
                    return text.IndexOf("Server", StringComparison.OrdinalIgnoreCase) >= 0;
                }
            }
        }
    }
}

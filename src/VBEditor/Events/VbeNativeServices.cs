using System;
using System.Collections.Generic;
using System.Windows.Forms;
using NetOffice.VBIDEApi;

namespace VBEditor.Events
{
    /// <summary>
    /// Native window services of the VBA editor: listens to the messages of its main window and
    /// reports window activation and modules that were saved.
    /// </summary>
    public class VbeNativeServices
    {
        private const int WM_ACTIVATE = 0x0006;
        private const int WA_INACTIVE = 0;

        private LorbeLia.Setting _settings;
        private MainWindowHook _mainWindowHook;
        private Dictionary<string, string> _savedCode = new Dictionary<string, string>();

        public static event EventHandler<VBEWindowStatusEventArgs> VBEWindowStatusChanged;
        public static event EventHandler<VBEModuleStatusEventArgs> VBEModuleStatusChanged;

        public VbeNativeServices(LorbeLia.Setting settings)
        {
            _settings = settings;
        }

        public void HookAllEvents()
        {
            CheckSavedModules(false);

            _mainWindowHook = new MainWindowHook(this);
            _mainWindowHook.AssignHandle(new IntPtr(_settings.VBE.MainWindow.HWnd));
        }

        public void UnhookAll()
        {
            if (_mainWindowHook != null)
            {
                _mainWindowHook.ReleaseHandle();
                _mainWindowHook = null;
            }
        }

        private void OnActivate(IntPtr wParam)
        {
            try
            {
                // The low word of wParam is WA_INACTIVE when the window loses the activation.
                bool bIsActive = (wParam.ToInt64() & 0xFFFF) != WA_INACTIVE;

                VBEWindowStatusChanged?.Invoke(this, new VBEWindowStatusEventArgs(bIsActive));

                CheckSavedModules(true);
            }
            catch (Exception ex)
            {
                LorbeLia.AddInHelpers.StoreLastError(ex, _settings, "VbeNativeServices.OnActivate");
            }
        }

        /// <summary>
        /// Remembers the code of every saved component; with bRaiseEvents each saved component
        /// whose code differs from the code seen last (or that is new) raises
        /// VBEModuleStatusChanged. The code is compared as well as the Saved flag because a
        /// module can be changed and saved while the editor stays active, between two messages.
        /// </summary>
        private void CheckSavedModules(bool bRaiseEvents)
        {
            if (_settings.VBE.ActiveVBProject == null)
            {
                return;
            }

            foreach (VBComponent component in _settings.VBE.ActiveVBProject.VBComponents)
            {
                if (bRaiseEvents == true && component.Saved == false)
                {
                    continue;
                }

                CodeModule codeModule = component.CodeModule;
                string sCode = codeModule.CountOfLines > 0 ? codeModule.Lines(1, codeModule.CountOfLines) : "";
                string sLastCode;

                if (bRaiseEvents == true && (_savedCode.TryGetValue(component.Name, out sLastCode) == false || sLastCode != sCode))
                {
                    VBEModuleStatusChanged?.Invoke(this, new VBEModuleStatusEventArgs(component.Name));
                }

                _savedCode[component.Name] = sCode;
            }
        }

        private class MainWindowHook : NativeWindow
        {
            private VbeNativeServices _services;

            public MainWindowHook(VbeNativeServices services)
            {
                _services = services;
            }

            protected override void WndProc(ref Message m)
            {
                if (m.Msg == WM_ACTIVATE)
                {
                    _services.OnActivate(m.WParam);
                }

                base.WndProc(ref m);
            }
        }
    }
}

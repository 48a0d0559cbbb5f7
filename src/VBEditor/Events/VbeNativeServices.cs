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
        private Dictionary<string, bool> _savedStates = new Dictionary<string, bool>();

        public static event EventHandler<VBEWindowStatusEventArgs> VBEWindowStatusChanged;
        public static event EventHandler<VBEModuleStatusEventArgs> VBEModuleStatusChanged;

        public VbeNativeServices(LorbeLia.Setting settings)
        {
            _settings = settings;
        }

        public void HookAllEvents()
        {
            CheckSavedStates(false);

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

                CheckSavedStates(true);
            }
            catch (Exception ex)
            {
                LorbeLia.AddInHelpers.StoreLastError(ex, _settings, "VbeNativeServices.OnActivate");
            }
        }

        /// <summary>
        /// Remembers every component's Saved flag; with bRaiseEvents each component that turned
        /// from unsaved to saved since the last look raises VBEModuleStatusChanged.
        /// </summary>
        private void CheckSavedStates(bool bRaiseEvents)
        {
            if (_settings.VBE.ActiveVBProject == null)
            {
                return;
            }

            foreach (VBComponent component in _settings.VBE.ActiveVBProject.VBComponents)
            {
                bool bWasSaved = true;
                bool bIsSaved = component.Saved;

                if (bRaiseEvents == true && _savedStates.TryGetValue(component.Name, out bWasSaved) == true && bWasSaved == false && bIsSaved == true)
                {
                    VBEModuleStatusChanged?.Invoke(this, new VBEModuleStatusEventArgs(component.Name));
                }

                _savedStates[component.Name] = bIsSaved;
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

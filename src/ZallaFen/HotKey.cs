using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace ZallaFen
{
    /// <summary>
    /// The modifier keys of a hot key, with the values of Win32's MOD_ALT, MOD_CONTROL, MOD_SHIFT
    /// and MOD_WIN.
    /// </summary>
    [Flags]
    public enum KeyModifiers
    {
        None = 0,
        Alt = 1,
        Control = 2,
        Shift = 4,
        Windows = 8
    }

    /// <summary>
    /// A key with modifiers, written as "Ctrl+Alt+Shift+Win+Key" (modifiers in this order, the key
    /// by its Keys name, digits as "0".."9"), e.g. "Ctrl+Shift+K" or "Alt+F5".
    /// </summary>
    public class HotKey
    {
        private readonly Keys _key;
        private readonly KeyModifiers _modifiers;
        private int _hotKeyId;

        public HotKey(Keys key, KeyModifiers modifiers)
        {
            _key = key;
            _modifiers = modifiers;
        }

        public Keys Key
        {
            get { return _key; }
        }

        public KeyModifiers Modifiers
        {
            get { return _modifiers; }
        }

        /// <summary>
        /// The tag of the command bar button that shows this hot key.
        /// </summary>
        public string ButtonTag { get; set; }

        /// <summary>
        /// The id of the Win32 registration; 0 while not registered.
        /// </summary>
        public int HotKeyId
        {
            get { return _hotKeyId; }
        }

        /// <summary>
        /// Reads the form ToString writes. Modifiers: Ctrl (or Control), Alt, Shift, Win (or
        /// Windows), in any order and case. Throws a FormatException for anything else.
        /// </summary>
        public static HotKey Parse(string text)
        {
            KeyModifiers modifiers = KeyModifiers.None;
            Keys key = Keys.None;

            foreach (string rawPart in (text ?? "").Split('+'))
            {
                string part = rawPart.Trim();

                switch (part.ToLowerInvariant())
                {
                    case "ctrl":
                    case "control":
                        modifiers |= KeyModifiers.Control;
                        break;
                    case "alt":
                        modifiers |= KeyModifiers.Alt;
                        break;
                    case "shift":
                        modifiers |= KeyModifiers.Shift;
                        break;
                    case "win":
                    case "windows":
                        modifiers |= KeyModifiers.Windows;
                        break;
                    default:
                        if (key != Keys.None)
                        {
                            throw new FormatException("Hot key with more than one key: " + text);
                        }

                        if (part.Length == 1 && char.IsDigit(part[0]))
                        {
                            part = "D" + part;
                        }

                        // Keys would also take numbers and lists of names; only single names count
                        if (part.Length == 0 || char.IsDigit(part[0]) || part.Contains(",") || Enum.TryParse(part, true, out key) == false || key == Keys.None)
                        {
                            throw new FormatException("Unknown key in hot key: " + text);
                        }
                        break;
                }
            }

            if (key == Keys.None)
            {
                throw new FormatException("Hot key without key: " + text);
            }

            return new HotKey(key, modifiers);
        }

        public override string ToString()
        {
            string text = "";

            if ((_modifiers & KeyModifiers.Control) != 0)
            {
                text += "Ctrl+";
            }

            if ((_modifiers & KeyModifiers.Alt) != 0)
            {
                text += "Alt+";
            }

            if ((_modifiers & KeyModifiers.Shift) != 0)
            {
                text += "Shift+";
            }

            if ((_modifiers & KeyModifiers.Windows) != 0)
            {
                text += "Win+";
            }

            if (_key >= Keys.D0 && _key <= Keys.D9)
            {
                return text + (char)('0' + (_key - Keys.D0));
            }

            return text + _key.ToString();
        }

        /// <summary>
        /// Registers the key system-wide for HotKeyManager's window; HotKeyManager.HotKeyPressed
        /// then reports it. Throws when Windows refuses (e.g. the key is taken).
        /// </summary>
        public void Register()
        {
            _hotKeyId = HotKeyManager.Register(_key, _modifiers);
        }

        public void Unregister()
        {
            HotKeyManager.Unregister(_hotKeyId);
            _hotKeyId = 0;
        }
    }

    public class HotKeyEventArgs : EventArgs
    {
        public HotKeyEventArgs(Keys key, KeyModifiers modifiers)
        {
            Key = key;
            Modifiers = modifiers;
        }

        public Keys Key { get; private set; }

        public KeyModifiers Modifiers { get; private set; }
    }

    /// <summary>
    /// Owns the hidden window that Windows sends WM_HOTKEY to. The window is created on
    /// the thread of the first registration, whose message loop then delivers the hot keys.
    /// </summary>
    public static class HotKeyManager
    {
        private const int WM_HOTKEY = 0x0312;

        private static MessageWindow _window;
        private static int _lastId;

        public static event EventHandler<HotKeyEventArgs> HotKeyPressed;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        internal static int Register(Keys key, KeyModifiers modifiers)
        {
            if (_window == null)
            {
                _window = new MessageWindow();
            }

            int id = Interlocked.Increment(ref _lastId);

            if (RegisterHotKey(_window.Handle, id, (uint)modifiers, (uint)key) == false)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            return id;
        }

        internal static void Unregister(int id)
        {
            if (_window != null && id != 0)
            {
                UnregisterHotKey(_window.Handle, id);
            }
        }

        private class MessageWindow : NativeWindow
        {
            public MessageWindow()
            {
                // a window that is never shown (no WS_VISIBLE); Mono has no message-only windows
                CreateParams cp = new CreateParams();
                cp.Caption = "ZallaFen.HotKeyManager";
                CreateHandle(cp);
            }

            protected override void WndProc(ref Message m)
            {
                if (m.Msg == WM_HOTKEY)
                {
                    long lParam = m.LParam.ToInt64();
                    Keys key = (Keys)((lParam >> 16) & 0xFFFF);
                    KeyModifiers modifiers = (KeyModifiers)(lParam & 0xFFFF);

                    EventHandler<HotKeyEventArgs> handler = HotKeyPressed;
                    if (handler != null)
                    {
                        handler(null, new HotKeyEventArgs(key, modifiers));
                    }
                }

                base.WndProc(ref m);
            }
        }
    }
}

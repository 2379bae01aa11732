/*
 * A system-wide hot key: user32 RegisterHotKey on the calling thread, whose WM_HOTKEY message runs
 * the key's action. Dispose unregisters it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Interop;
using MyNetLibrary.Libraries;

namespace W999Lib.Models
{
    public class HotKey : IDisposable
    {
        [Flags]
        public enum KeyModifier
        {
            None = 0x0000,
            Alt = 0x0001,
            Ctrl = 0x0002,
            Shift = 0x0004,
            Win = 0x0008,
        }

        static readonly Dictionary<int, HotKey> _registered = new Dictionary<int, HotKey>();

        readonly Action<HotKey> _action;
        bool _isRegistered;

        public HotKey(Key key, KeyModifier keyModifiers, Action<HotKey> action, bool register)
        {
            Key = key;
            KeyModifiers = keyModifiers;
            _action = action;
            if (register)
                Register();
        }

        public Key Key { get; }
        public KeyModifier KeyModifiers { get; }

        /// <summary>The virtual key in the low word, the modifiers above it.</summary>
        public int Id => KeyInterop.VirtualKeyFromKey(Key) + ((int)KeyModifiers << 16);

        public bool Register()
        {
            _isRegistered = User32Library.RegisterHotKey(IntPtr.Zero, Id, (uint)KeyModifiers, (uint)KeyInterop.VirtualKeyFromKey(Key));
            if (_registered.Count == 0)
                ComponentDispatcher.ThreadFilterMessage += threadFilterMessage;
            _registered[Id] = this;
            return _isRegistered;
        }

        public void Unregister()
        {
            if (_isRegistered)
                User32Library.UnregisterHotKey(IntPtr.Zero, Id);
            _isRegistered = false;
            _registered.Remove(Id);
        }

        static void threadFilterMessage(ref MSG msg, ref bool handled)
        {
            if (handled || msg.message != (int)Message.WM_HOTKEY)
                return;
            if (_registered.TryGetValue((int)msg.wParam, out HotKey hotKey))
            {
                hotKey._action?.Invoke(hotKey);
                handled = true;
            }
        }

        public void Dispose()
        {
            Unregister();
        }
    }
}

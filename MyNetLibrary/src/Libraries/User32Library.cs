/*
 * Declares P/Invoke entry points in user32 for finding windows, sending or posting messages, and
 * registering hotkeys, along with the message codes used with them.
 */
using System;
using System.Runtime.InteropServices;

namespace MyNetLibrary.Libraries
{
    public enum Message : uint
    {
        WM_QUIT = 0x12,
        WM_COMMAND = 0x0111,
        WM_HOTKEY = 0x0312,
    }

    public static class User32Library
    {
        [DllImport("User32.dll", SetLastError = true)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// SendMessage blocks until the target window has handled the message, while PostMessage
        /// only queues it; wParam is declared as int here.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int SendMessage(
              IntPtr hwnd,
              uint wMsg,
              int wParam,
              IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern bool PostMessage(IntPtr hWnd, uint Msg, int wParam, IntPtr lParam);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool UnregisterHotKey(IntPtr hWnd, int id);
    }
}

/*
 * Win32 declarations for adding items to a window's system menu and bringing a window to the
 * front; WM_SYSCOMMAND is the message that carries a chosen menu item's id.
 */
using System;
using System.Runtime.InteropServices;

namespace Win32Ex {
    public static class WindowAPI {
        public const int WM_SYSCOMMAND = 0x0112;

        [Flags]
        public enum MenuFlags : uint {
            MF_STRING = 0x0000,
            MF_BYPOSITION = 0x0400,
            MF_SEPARATOR = 0x0800
        }

        [DllImport("user32.dll")]
        public static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool InsertMenu(IntPtr hMenu, Int32 wPosition, MenuFlags wFlags, Int32 wIDNewItem, string lpNewItem);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}

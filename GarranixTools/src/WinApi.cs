using System;
using System.Runtime.InteropServices;


namespace Garranix.Tools
{
    /// <summary>
    /// The user32 calls of this program. Under Mono on Linux, GarranixTools.exe.config maps
    /// user32.dll to the stand-in of stubs/winapi.
    /// </summary>
    public static class WinApi
    {
        /// <summary>
        /// Sent by PostMessage to every top-level window.
        /// </summary>
        public const int HWND_BROADCAST = 0xffff;

        /// <summary>
        /// ShowWindow command that restores a minimized window to its normal size and position.
        /// </summary>
        public const int SW_RESTORE = 9;

        [DllImport("user32.dll")]
        public static extern int RegisterWindowMessage(string message);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Restores the window if it is minimized and makes it the foreground window. Windows may
        /// refuse the foreground and flash the taskbar button instead.
        /// </summary>
        public static void ShowToFront(IntPtr window)
        {
            ShowWindow(window, SW_RESTORE);
            SetForegroundWindow(window);
        }
    }
}

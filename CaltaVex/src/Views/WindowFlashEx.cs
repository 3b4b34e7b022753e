using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace CaltaVex.Views
{
    /// <summary>
    /// Flashes a window's taskbar button and caption to draw the user's attention.
    /// </summary>
    public static class WindowFlashEx
    {
        private const uint FLASHW_STOP = 0;
        private const uint FLASHW_ALL = 3;
        private const uint FLASHW_TIMERNOFG = 12;

        /// <summary>
        /// Flashes until the window comes to the foreground.
        /// </summary>
        public static void FlashWindow(this Window window)
        {
            Flash(window, FLASHW_ALL | FLASHW_TIMERNOFG);
        }

        public static void StopFlashingWindow(this Window window)
        {
            Flash(window, FLASHW_STOP);
        }

        private static void Flash(Window window, uint flags)
        {
            var info = new FLASHWINFO
            {
                hwnd = new WindowInteropHelper(window).Handle,
                dwFlags = flags,
                uCount = uint.MaxValue,
                dwTimeout = 0
            };
            info.cbSize = (uint) Marshal.SizeOf(info);
            FlashWindowEx(ref info);
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct FLASHWINFO
        {
            public uint cbSize;
            public IntPtr hwnd;
            public uint dwFlags;
            public uint uCount;
            public uint dwTimeout;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool FlashWindowEx(ref FLASHWINFO pwfi);
    }
}

using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

// Stand-in for the outside library ClassScheduler.WPF.Utils, which no package registry serves.
// It holds only the member GlobalUtil calls, written from that caller.
namespace ClassScheduler.WPF.Utils
{
    public static class WindowExtensions
    {
        private static readonly IntPtr HWND_BOTTOM = new IntPtr(1);
        private const uint SWP_NOSIZE = 0x0001;
        private const uint SWP_NOMOVE = 0x0002;
        private const uint SWP_NOACTIVATE = 0x0010;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        /// <summary>
        /// Moves the window to the bottom of the Z order without moving, sizing or activating it.
        /// </summary>
        public static void SetBottom(this Window window)
        {
            IntPtr hwnd = new WindowInteropHelper(window).EnsureHandle();
            SetWindowPos(hwnd, HWND_BOTTOM, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE | SWP_NOACTIVATE);
        }
    }
}

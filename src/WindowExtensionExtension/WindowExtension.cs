using System;
using System.Collections;
using System.Windows;
using System.Windows.Interop;
using windowsAppProcedureCore;
using windowsAppProcedure.util;

namespace WindowExtensionExtension
{
    public static class WindowExtension
    {

        /// <summary>
        /// Owns the window under every top-level window that hosts SHELLDLL_DefView (the desktop
        /// icon view), so the window stays above the desktop icons. If there are several matches,
        /// the last one wins.
        /// </summary>
        public static void SetThisAsDesktopChild(this Window window)
        {
            ArrayList AliveWindows = new ArrayList();
            MainWindow.EnumWindows(MainWindow.GetWindowHandle, AliveWindows);

            foreach (object WindowPointer in AliveWindows)
            {
                /*Let's find the UserCanvas window
                  This is the window where desktop icons are located*/
                IntPtr hHelperWnd = MainWindow.FindWindowEx((IntPtr)WindowPointer, IntPtr.Zero, "SHELLDLL_DefView", null);
                if (hHelperWnd != IntPtr.Zero)
                {
                    var helper = new WindowInteropHelper(window);
                    // EnsureHandle creates the handle without showing the window, which Owner
                    // needs.
                    helper.EnsureHandle();
                    helper.Owner = hHelperWnd;
                }
            }
        }

        const int GWL_HWNDPARENT = -8;

        public static void RemoveOwner(this Window window)
        {
            var interopHelper = new WindowInteropHelper(window);
            interopHelper.EnsureHandle();
            // GWL_HWNDPARENT changes the owner, not the parent; setting it to zero detaches the
            // window from the desktop view.
            SetWindowLong(interopHelper.Handle, GWL_HWNDPARENT, IntPtr.Zero.ToInt32());
        }

        const int GWL_STYLE = -16, WS_MAXIMIZEBOX = 0x10000;

        const uint MF_BYCOMMAND = 0x00000000;

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hwnd, int index);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hwnd, int index, int newStyle);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool DeleteMenu(IntPtr hMenu, uint uPosition, uint uFlags);

        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        /// <summary>
        /// Removes the maximise box. Unless the window is in OBS mode, it also adds the tool-window
        /// flag to the extended style, which hides the window from Alt+Tab and the taskbar; the
        /// other extended style bits stay (a transparent window needs WS_EX_LAYERED).
        /// </summary>
        public static void setEnableFalseMax(this MainWindow window)
        {
            const int GWL_EXSTYLE = -20, WS_EX_TOOLWINDOW = 0x80;
            var windowHandle = new WindowInteropHelper(window).Handle;
            var oldStyle = GetWindowLong(windowHandle, GWL_STYLE);
            var newStyle = oldStyle & ~WS_MAXIMIZEBOX; // Bitwise op to remove the maximize box
            SetWindowLong(windowHandle, GWL_STYLE, newStyle);
            if (window.dialogEntity !=null && window.dialogEntity.widgetStyleConfig !=null && true == window.dialogEntity.widgetStyleConfig.isObs)
            {
                LogUtil.i("无须设置隐藏");
                return;
            }
            SetWindowLong(windowHandle, GWL_EXSTYLE, GetWindowLong(windowHandle, GWL_EXSTYLE) | WS_EX_TOOLWINDOW); //这里设置窗口不在Alt+Tab列表里出现
            LogUtil.i("禁止最大化");
        }

        public static void showDialogInTask(this Window window)
        {
            const int GWL_EXSTYLE = -20, WS_EX_APPWINDOW = 0x40000, WS_EX_TOOLWINDOW = 0x80;
            var windowHandle = new WindowInteropHelper(window).Handle;

            // Adds the app-window flag and drops the tool-window flag again; the other extended
            // style bits stay.
            SetWindowLong(windowHandle, GWL_EXSTYLE, GetWindowLong(windowHandle, GWL_EXSTYLE) & ~WS_EX_TOOLWINDOW | WS_EX_APPWINDOW);
        }

        public static void RemoveSystemMenu(this Window window)
        {
            IntPtr hwnd = new WindowInteropHelper(window).Handle;
            // false returns the window's own copy of the menu, so deleting items does not affect
            // other windows.
            IntPtr hMenu = GetSystemMenu(hwnd, false);
            if (hMenu != IntPtr.Zero)
            {
                DeleteMenu(hMenu, 0xF060, MF_BYCOMMAND); // 关闭
                DeleteMenu(hMenu, 0xF100, MF_BYCOMMAND); // 键盘菜单
                DeleteMenu(hMenu, 0xF020, MF_BYCOMMAND); // 最小化
                DeleteMenu(hMenu, 0xF030, MF_BYCOMMAND); // 最大化
            }
        }
    }
}

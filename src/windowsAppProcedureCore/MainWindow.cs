using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using WebView2Extension;
using WindowExtensionExtension;
using YourNamespace;
using windowsAppProcedureCore.EX;
using windowsAppProcedureCore.entity;
using windowsAppProcedureCore.util;

namespace windowsAppProcedureCore
{
    /// <summary>
    /// The program's window: a borderless window whose content is a WebView2. The main window
    /// shows the page at startup; widget windows are opened by the page through myApi.
    /// </summary>
    public class MainWindow : Window
    {
        public WidgetDialogEntity dialogEntity;
        public bool isObsModel = false;
        public bool stopAutoHide = false;
        public bool topmostValue = false;
        public bool set_bottom_ed = false;
        public bool _isHide = false;
        public double _oldLeft;
        public double _oldTop;
        public WebView2 webView;

        private bool isLock = false;
        private bool isBottomAlways = false;
        /// <summary>
        /// The user is moving or sizing the window (between WM_ENTERSIZEMOVE and WM_EXITSIZEMOVE).
        /// </summary>
        private bool isSizeMove = false;

        private const int WM_WINDOWPOSCHANGING = 0x0046;
        private const int WM_ENTERSIZEMOVE = 0x0231;
        private const int WM_EXITSIZEMOVE = 0x0232;
        private const int SWP_NOSIZE = 0x0001;
        private const int SWP_NOMOVE = 0x0002;
        private const int DWMWA_WINDOW_CORNER_PREFERENCE = 33;
        private static readonly IntPtr HWND_BOTTOM = new IntPtr(1);

        [StructLayout(LayoutKind.Sequential)]
        private struct WINDOWPOS
        {
            public IntPtr hwnd;
            public IntPtr hwndInsertAfter;
            public int x;
            public int y;
            public int cx;
            public int cy;
            public int flags;
        }

        public delegate bool EnumWindowsCallback(IntPtr hwnd, ArrayList windowHandles);

        private delegate bool EnumWindowsProc(IntPtr hwnd, IntPtr lParam);

        [DllImport("user32.dll", EntryPoint = "EnumWindows")]
        private static extern bool EnumWindowsNative(EnumWindowsProc callback, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        [DllImport("dwmapi.dll")]
        private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attribute, ref int value, int size);

        public MainWindow(bool isMain, bool isAutoStart, string url)
        {
            // The handle is not created here: updateDialogStyle may still turn AllowsTransparency
            // off before the first Show.
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            ShowInTaskbar = isMain;
            if (isMain)
            {
                Width = 1200;
                Height = 800;
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            webView = new WebView2();
            Content = webView;
            SourceInitialized += (sender, e) =>
            {
                if (isMain)
                {
                    this.showDialogInTask();
                }
                else
                {
                    this.setEnableFalseMax();
                    this.RemoveSystemMenu();
                }
                HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(WndProc);
            };
            Loaded += async (sender, e) =>
            {
                if (isMain && isAutoStart)
                {
                    // 开机自启动时只显示托盘
                    Hide();
                }
                await webView.initDefaultConfig(isMain, url, new WebApiObject(this), showLoadResult);
            };
        }

        /// <summary>
        /// The callback of the page's loading: a failure's message is shown to the user.
        /// </summary>
        public void showLoadResult(bool success, string msg)
        {
            if (!success)
            {
                MessageBox.Show(msg, LocalizationUtility.GetString("Prompt"));
            }
        }

        public void setTopmostValue(bool value)
        {
            topmostValue = value;
            Topmost = value;
        }

        /// <summary>
        /// 1: fade in, when a docked window comes back.
        /// </summary>
        public void StartWindowAnimation(int type)
        {
            if (type == 1)
            {
                BeginAnimation(OpacityProperty, new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(300)));
            }
        }

        public void setParentDefView()
        {
            this.SetThisAsDesktopChild();
        }

        public void setBlur()
        {
            AcrylicHelper.EnableAcrylic(this);
        }

        public void setNoBlur()
        {
            AcrylicHelper.EnableAcrylic(this, 0);
        }

        /// <summary>
        /// Windows 11 corners: 2 round, 1 square.
        /// </summary>
        public void setRadius(bool isRadius)
        {
            int preference = isRadius ? 2 : 1;
            DwmSetWindowAttribute(new WindowInteropHelper(this).EnsureHandle(), DWMWA_WINDOW_CORNER_PREFERENCE, ref preference, sizeof(int));
        }

        /// <summary>
        /// A WPF colour string such as "#01000000" (#AARRGGBB).
        /// </summary>
        public void SetBackground(string color)
        {
            Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
        }

        /// <summary>
        /// A locked window can be neither resized nor moved by the user.
        /// </summary>
        public void setLock(bool isLock)
        {
            this.isLock = isLock;
            ResizeMode = isLock ? ResizeMode.NoResize : ResizeMode.CanResize;
        }

        public void setBottomAlWays()
        {
            isBottomAlways = true;
        }

        public void undoSetWindowBottom()
        {
            isBottomAlways = false;
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_ENTERSIZEMOVE || msg == WM_EXITSIZEMOVE)
            {
                isSizeMove = msg == WM_ENTERSIZEMOVE;
            }
            else if (msg == WM_WINDOWPOSCHANGING && ((isLock && isSizeMove) || isBottomAlways))
            {
                WINDOWPOS pos = Marshal.PtrToStructure<WINDOWPOS>(lParam);
                if (isLock && isSizeMove)
                {
                    pos.flags |= SWP_NOMOVE | SWP_NOSIZE;
                }
                if (isBottomAlways)
                {
                    pos.hwndInsertAfter = HWND_BOTTOM;
                }
                Marshal.StructureToPtr(pos, lParam, false);
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Posts {"key": key, "data": data} to the page, once its CoreWebView2 exists.
        /// </summary>
        public void SendMessageToJavaScript<T>(string key, T data)
        {
            if (webView.CoreWebView2 != null)
            {
                webView.CoreWebView2.PostWebMessageAsJson(JsonConvert.SerializeObject(new { key = key, data = data }));
            }
        }

        /// <summary>
        /// The data of a "notice" message.
        /// </summary>
        public static object generalNotice(string noticeKey, object data)
        {
            return new { noticeKey = noticeKey, data = data };
        }

        public static bool EnumWindows(EnumWindowsCallback callback, ArrayList windowHandles)
        {
            return EnumWindowsNative((hwnd, lParam) => callback(hwnd, windowHandles), IntPtr.Zero);
        }

        public static bool GetWindowHandle(IntPtr hwnd, ArrayList windowHandles)
        {
            windowHandles.Add(hwnd);
            return true;
        }
    }
}

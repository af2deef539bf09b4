/*
 * Starts the desktop app and handles its global behaviour. Main creates App, and OnStartup reads
 * the display scale and picks the page address from the static flags. It then checks that WebView2
 * is installed and uses a named mutex plus the named pipe "WpfAppPipe" so a second launch hands
 * control to the first. The first instance opens the main window and tray icon. Widget windows
 * live in the static windowMap, which receives JavaScript broadcasts. A global mouse hook drives
 * edge auto-hide through HookOnOnMouseActivity, CheckIsHide, CheckMouseIsWindowBorder and
 * SetIsHide, and a timer can pause auto-hide while a listed game process runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Threading;
using windowsAppProcedure;
using windowsAppProcedure.util;
using windowsAppProcedureCore.entity;
using static System.Net.Mime.MediaTypeNames;
using Application = System.Windows.Application;
using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;
using MessageBox = System.Windows.MessageBox;
using ProcessStartInfo = System.Diagnostics.ProcessStartInfo;
using ToolTip = System.Windows.Controls.ToolTip;
using Window = System.Windows.Window;
using windowsAppProcedureCore.util;
using Image = System.Windows.Controls.Image;
using Path = System.IO.Path;
using Rectangle = System.Drawing.Rectangle;
using Graphics = System.Drawing.Graphics;

namespace windowsAppProcedureCore
{
    public class App : Application
    {
        /// <summary>
        /// Single-instance lock, created in OnStartup and released by ReleaseMutex; it stays null
        /// when WebView2 is missing.
        /// </summary>
        private static Mutex mutex;
        protected override async void OnStartup(StartupEventArgs e)
        {
            // The assembly found here is the one LocalizationUtility reads its resource strings
            // from, so every GetString call below depends on this initialization.
            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetAssembly(this.GetType());

            LocalizationUtility.Initialize("windowsAppProcedureCore.Properties.Resources", assembly);
            // 检查操作系统版本是否为Windows 7
            if (IsWindows7())
            {
                // Only a warning; startup carries on after the box is closed.
                System.Windows.MessageBox.Show(LocalizationUtility.GetString("UnsupportedSystemVersion"), LocalizationUtility.GetString("SystemPrompt"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            var time = DateTime.Now;

            // The scale query runs on the thread pool. Because OnStartup starts on the UI thread,
            // the code after the await resumes there.
            float sreenScale = await Task.Run(() =>
            {
                return GetSreenScaleAPI.GetSreenScale();
            });
            // SREEN_SCALE is logged before it may be overwritten, so the log shows the old and new
            // values side by side.
            LogUtil.i("缩放比例" + SREEN_SCALE + "," + sreenScale);
            // Only scales above 2.0 or exactly 1.75 switch on the mouse-coordinate correction. For
            // example, 2.5 sets SREEN_SCALE to 2.5, while 1.5 leaves SREEN_SCALE_CHANE false and
            // the scale at 1.0.
            if (sreenScale > 2.0f)
            {
                SREEN_SCALE_CHANE = true;
                SREEN_SCALE = sreenScale;
            }
            else if (sreenScale == 1.75)
            {
                SREEN_SCALE_CHANE = true;
                SREEN_SCALE = 1.75f;
            }

            LogUtil.i("耗时：" + (DateTime.Now - time));
            if (!isCheckJsFile)
            {
                MessageBox.Show(LocalizationUtility.GetString("UnverifiedFiles"));
            }
            // The first true flag in this chain wins. If none is true, ip keeps its field
            // initializer. With the shown defaults only isLocalWeb is true, so ip becomes the
            // assets/index.html path under the app's base directory.
            if (isLocalHostWeb)
            {
                ip = "http://localhost:8080";
            }
            else if (isLocalHostWebDebug)
            {
                ip = "http://localhost:8081";
            }
            else if (isLocalNetWebDebug)
            {
                ip = "http://127.0.0.1:5500/net_widget_earth.html";
            }
            else if (is_127_0_0_1)
            {
                ip = "http://127.0.0.1:8080/index.html";
            }
            else if (isLocalWeb)
            {
                ASSETS_PATH = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "assets");
                string path = Path.Combine(ASSETS_PATH, "index.html");
                LogUtil.i("加载地址" + path);
                ip = path;
            }
            // Everything that creates windows is gated on WebView2 being present; otherwise the
            // user is only offered the installer.
            if (WebView2RegisterUtil.isInstallWebView2())
            {
                // 创建并获取Mutex对象
                mutex = new Mutex(true, "YourCompany_YourAppName_Mutex", out bool createdNew);

                // 如果Mutex已经被创建，表示已有一个实例在运行，退出当前实例
                if (isAutoStart = AutoStartHelper.isAutoStart(e))
                {
                    //  启动项
                    createdNew = true;
                }
                // Kept in a static field so other code can tell how the app was launched.
                isProjectStart = AutoStartHelper.isProjectStart(e);

                // createdNew is true when this process created the named mutex, or it is forced
                // true for an auto-start launch, which skips the duplicate check.
                if (createdNew)
                {
                    // The base call raises the Startup event before any window exists.
                    base.OnStartup(e);
                    // 主实例
                    this.DispatcherUnhandledException += App_DispatcherUnhandledException;
                    // Covers exceptions off the UI thread; the dispatcher handler added just above
                    // covers the UI thread.
                    AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
                    GlobalUtil.supportRadiusAcrylic = GlobalUtil.checkSupportRadiusAcrylic();
                    // The page loaded is ip plus loginFragment, e.g.
                    // ".../assets/index.html#/LoginFragment" with the default flags.
                    mainWindow = new MainWindow(true, AutoStartHelper.isAutoStart(e), ip + loginFragment);
                    mainWindow.Show();
                    // This is async void and returns at its first await, so initTray runs right
                    // after while the pipe listener keeps waiting.
                    ReceiveMessageFromNewInstance();
                    // 设置托盘
                    initTray();
                }
                else
                {
                    // With the flag true (its shown default), a second launch asks the running
                    // instance to show its window. SendMessageToRunningInstance ends this process,
                    // so the return is only reached if that call throws.
                    if (CHANGE_2024_12_25)
                    {
                        SendMessageToRunningInstance("Activate");
                        return;
                    }
                    else
                    {
                        //开启提示
                        MessageBox.Show("zaltalor 已经在运行，请勿重复启动 （请检查屏幕右下角系统托盘是否有极序logo在运行。）", "提示", MessageBoxButton.OKCancel);
                        // The duplicate launch shuts down whatever the user clicks in the box.
                        App.Current.Shutdown();
                        return;
                    }
                }
                // Reached only by the primary instance, because both duplicate branches return
                // first.
                mApp = this;
            }
            else
            {
                // Both answers end the app; OK also launches the bundled installer before shutting
                // down.
                if (MessageBox.Show(LocalizationUtility.GetString("MissingFrameworkComponents"), LocalizationUtility.GetString("Prompt"), MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    //  提示安装WebView2运行时
                    InstallWebView2();
                    Application.Current.Shutdown();
                }
                else
                {
                    Application.Current.Shutdown();
                }
            }
        }
        /// <summary>
        /// 变更20241225，防止用户多开桌面。集成mutex冲突退出
        /// </summary>
        public static bool CHANGE_2024_12_25 = true;

        /// <summary>
        /// WPF windows need a single-threaded apartment thread, so the entry point carries this
        /// attribute.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            var application = new App();
            application.Run();
        }

        /// <summary>
        /// Nulling the field after disposal makes later calls do nothing. Mutex.ReleaseMutex throws
        /// if the calling thread does not own the mutex.
        /// </summary>
        public static void ReleaseMutex()
        {
            if (mutex != null)
            {
                mutex.ReleaseMutex();  // 释放Mutex
                mutex.Dispose();       // 释放Mutex资源
                mutex = null;          // 设置为null，避免重复释放
            }
        }
        /// <summary>
        /// 静态实例
        /// </summary>
        public static App mApp = null;
        /// <summary>
        /// Tray menu items, built in initTray and held in static fields so they can be reached from
        /// elsewhere.
        /// </summary>
        public static System.Windows.Forms.ToolStripMenuItem showMain = null;
        public static System.Windows.Forms.ToolStripMenuItem reloadMenuItem = null;
        public static System.Windows.Forms.ToolStripMenuItem exitMenuItem = null;

        /// <summary>
        /// Shortens the game-check interval to 10 seconds instead of one minute.
        /// </summary>
        public static bool isDebug = false;
        /// <summary>
        /// Source-selection flags read once in OnStartup, in the order of its if/else chain.
        /// </summary>
        public static bool isLocalWeb = true;
        public static bool isLocalHostWeb = false;
        public static bool isLocalHostWebDebug = false;
        public static bool isLocalNetWebDebug = false;
        public static bool is_127_0_0_1 = false;
        /// <summary>
        /// Divisor that CheckMouseIsWindowBorder and CheckIsHide apply to raw mouse coordinates,
        /// and only when SREEN_SCALE_CHANE is true.
        /// </summary>
        public static float SREEN_SCALE = 1.0f;//当前倍率
        public static bool SREEN_SCALE_CHANE = false;
        /// <summary>
        /// 程序启动时间毫秒
        /// </summary>
        public static long appStartTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        /// <summary>
        /// When false, OnStartup shows a warning box before continuing.
        /// </summary>
        public static bool isCheckJsFile = true;
        public static bool AsyncEnable = true;
        public static bool isProjectStart = false;
        public static bool isCheckRepetitionFile = true;
        public static int versionCodeInt = 55;
        public static string versionName = "4.5.1";
        public static int assetsFileNumber = 21;
        public static bool isToast = false;
        /// <summary>
        /// Fallback address used when no source flag in OnStartup matches.
        /// </summary>
        public static string ip = "http://127.0.0.1:8080";
        public static string loginFragment = "#/LoginFragment";
        public static string WidgetFragment = "#/WidgetView";
        public static string WidgetViewDialog = "#/WidgetViewDialog";
        /// <summary>
        /// Key under which the default widget is stored in windowMap.
        /// </summary>
        public static string default_widget_key = "default_widget_key";
        public static bool isAutoStart = false;
        /// <summary>
        /// Counter with no use in the code shown here.
        /// </summary>
        public static int getMsgCount = 0;
        public static string ASSETS_PATH = "";
        /// <summary>
        /// Primary window, created in OnStartup, that the pipe listener and the tray icon show or
        /// hide.
        /// </summary>
        public static MainWindow mainWindow;
        /// <summary>
        ///  游戏模式解决游戏显示问题。 轮询，判断是否是游戏进程，是则关闭贴边检测。
        /// </summary>
        private static DispatcherTimer _gameTimer;
        /// <summary>
        /// Guard that lets startGameCheck create only one timer.
        /// </summary>
        private static bool gameEnable = false;

        /// <summary>
        /// Process names compared case-insensitively with running processes. An empty list turns
        /// the game check off.
        /// </summary>
        public static List<string> gameProcesses = new List<string>();
        /// <summary>
        /// 开启停靠
        /// </summary>
        public static bool openAutoHide = false;
        /// <summary>
        /// 开启停靠标识
        /// </summary>
        private static bool openAutoHideed = false;
        /// <summary>
        /// 不持久,开启关闭不持久保存设置
        /// </summary>
        public static bool TEMP_STOP = false;
        /// <summary>
        /// 临界值值是true
        /// </summary>
        private static bool SCREEN_EDGE_FOCUS = false;
        /// <summary>
        /// Written by each game-check tick; while true, HookOnOnMouseActivity ignores all mouse
        /// events.
        /// </summary>
        public static bool gameStopAutoHide = false;
        /// <summary>
        /// 桌面视角时重新放置窗口.模拟桌面,效果失败
        /// </summary>
        public static bool SET_BOTTOM = false;
        /// <summary>
        /// Master switch for auto-hide, checked first in HookOnOnMouseActivity.
        /// </summary>
        public static bool enable_Auto_Hide = false;

        /// <summary>
        /// 防止重复添加鼠标监听事件
        /// </summary>
        private static bool isAddMouseHook = false;
        /// <summary>
        /// Flag with no reader in the code shown here.
        /// </summary>
        public static bool windowsSizeOrLocationChange = false;
        /// <summary>
        /// Tolerance, in screen units, for treating the cursor or a window as touching a screen
        /// edge.
        /// </summary>
        private double _border = 5;
        /// <summary>
        /// Width of the strip a hidden window leaves visible at the screen edge, e.g. a 300-wide
        /// window docked left sits at Left = -295.
        /// </summary>
        private double _borderHeight = 5;
        /// <summary>
        /// _isCanSet and _isNoticefyShow gate the move and scroll branches in
        /// HookOnOnMouseActivity.
        /// </summary>
        private bool _isCanSet = false;
        private bool _isNoticefyShow = false;
        /// <summary>
        /// Scale factors from GetDpi, set by AddMouseHookFunction and used by GetVirtualScreen as
        /// divisors.
        /// </summary>
        private double _dpiX;//屏幕缩放比
        private double _dpiY;//屏幕缩放比
        /// <summary>
        /// Open widget windows keyed by widget or dialog id. putWindow overwrites an existing key
        /// instead of adding a second one.
        /// </summary>
        public static Dictionary<string, MainWindow> windowMap = new Dictionary<string, MainWindow>();
        public static Dictionary<string, NetWidgetResource> netWidgetResourcesMap = new Dictionary<string, NetWidgetResource>();
        public static Dictionary<string, NetWidgetEntity> netWidgetEntityMap = new Dictionary<string, NetWidgetEntity>();
        /// <summary>
        /// key = mainwindow,value = NetWidgetEntity
        /// </summary>
        public static Dictionary<string, NetWidgetEntity> iframeIpWidgetEntityMap = new Dictionary<string, NetWidgetEntity>();
        /// <summary>
        /// Map from a key to a list of strings, not touched by the code shown here.
        /// </summary>
        public static Dictionary<string, List<string>> dirListenerMap = new Dictionary<string, List<string>>();
        /// <summary>
        /// Global mouse hook created once by AddMouseHookFunction.
        /// </summary>
        private WindowAutoHide.MouseHook _hook;



        /// <summary>
        /// Broadcasts to every widget window and then to the main window; mainWindow may still be
        /// null, which the null-conditional call allows.
        /// </summary>
        public static async void SendMessageToJavaScript<T>(string key, T dataParams)
        {
            foreach (KeyValuePair<string, MainWindow> pair in windowMap)
            {
                pair.Value.SendMessageToJavaScript(key, dataParams);
            }
            mainWindow?.SendMessageToJavaScript(key, dataParams);
        }
        /// <summary>
        /// TryGetValue keeps a missing key from throwing; the caller gets null instead.
        /// </summary>
        public static MainWindow getWidget(string key)
        {
            MainWindow mainWindow = null;
            if (windowMap.TryGetValue(key, out mainWindow))
            {
                return mainWindow;
            }
            else
            {
                return null;
            }
        }

        public static MainWindow getDefaultWidget()
        {
            return getWidget(default_widget_key);
        }
        /// <summary>
        /// Removing a key only drops the lookup entry; the window itself is not closed here.
        /// </summary>
        public static void removeDefaultWidget()
        {
            windowMap.Remove(default_widget_key);
        }
        public static void removeWidget(string dialogId)
        {
            windowMap.Remove(dialogId);
        }

        public static void putWindow(string key, MainWindow mainWindow)
        {
            windowMap[key] = mainWindow;
        }
        /// <summary>
        /// Windows 7 reports NT version 6.1, so only that exact major/minor pair matches.
        /// </summary>
        static bool IsWindows7()
        {
            // 获取操作系统版本信息
            OperatingSystem os = Environment.OSVersion;

            // 判断操作系统是否为Windows NT系列，并且版本号是否为6.1（Windows 7）
            return os.Platform == PlatformID.Win32NT && os.Version.Major == 6 && os.Version.Minor == 1;
        }

        /// <summary>
        /// 发送消息到当前运行实例
        /// </summary>
        /// <param name="message"></param>
        private static void SendMessageToRunningInstance(string message)
        {
            // Connect has no timeout, so this blocks until the primary instance's pipe server is
            // listening.
            using (NamedPipeClientStream client = new NamedPipeClientStream(".", "WpfAppPipe", PipeDirection.Out))
            {
                client.Connect();
                byte[] buffer = Encoding.UTF8.GetBytes(message);
                client.Write(buffer, 0, buffer.Length);
                // The process ends right after the write. The bytes reach the primary instance
                // once the pipe closes, which ends its ReadToEndAsync.
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// 接收重复启动的实例发来的消息，收到 "Activate" 时在界面线程显示主窗口。每条消息之后重新监听。
        /// </summary>
        private static async void ReceiveMessageFromNewInstance()
        {
            // Loops forever because each server stream serves one client; a new one is made for
            // the next duplicate launch.
            while (true)
            {
                // MaxAllowedServerInstances means creating a new server is not refused while an
                // old instance of the same pipe name is still being torn down.
                using (NamedPipeServerStream server = new NamedPipeServerStream("WpfAppPipe", PipeDirection.In, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                using (StreamReader reader = new StreamReader(server, Encoding.UTF8))
                {
                    await server.WaitForConnectionAsync();
                    // ReadToEndAsync completes only when the client closes its end, so the whole
                    // message is compared; any other text is ignored.
                    if (await reader.ReadToEndAsync() == "Activate")
                    {
                        mainWindow.Show();
                        mainWindow.WindowState = WindowState.Normal;
                        mainWindow.Activate();
                    }
                }
            }
        }

        /// <summary>
        /// 开启游戏进程检测
        /// </summary>
        public static void startGameCheck()
        {

            // A second call returns early, so only one timer ever ticks.
            if (gameEnable)
            {
                return;
            }
            gameEnable = true;
            _gameTimer = new DispatcherTimer();
            if (isDebug)
            {
                _gameTimer.Interval = TimeSpan.FromSeconds(10);
            }
            else
            {
                _gameTimer.Interval = TimeSpan.FromMinutes(1);
            }

            _gameTimer.Tick += Timer_Tick;
            _gameTimer.Start();
        }

        /// <summary>
        /// Runs on the UI thread. The process scan is awaited on the pool, so the UI does not stall
        /// while processes are listed.
        /// </summary>
        private static async void Timer_Tick(object? sender, EventArgs e)
        {
            bool gameing = await IsGameRunningAsync();
            gameStopAutoHide = gameing;
            LogUtil.i("是否禁用贴边检测" + gameing);
        }

        /// <summary>
        /// Compares running process names with the configured list after lowercasing both sides.
        /// Entries must match Process.ProcessName, which carries no ".exe" suffix.
        /// </summary>
        public static Task<bool> IsGameRunningAsync()
        {
            // 使用 Task.Run 异步检查游戏进程
            return Task.Run(() =>
            {
                if (gameProcesses.Count == 0)
                {
                    LogUtil.i("忽略检测");
                    return false;
                }
                // 使用 LINQ 来查找是否存在匹配的进程
                return Process.GetProcesses()
                    .Select(p => p.ProcessName.ToLower())
                    .Intersect(gameProcesses.Select(p => p.ToLower()))
                    .Any();
            });
        }
        /// <summary>
        /// Builds the tray icon from the packed logo resource. Left click toggles the main window,
        /// and the context menu offers the website link, show window and exit.
        /// </summary>
        private void initTray()
        {
            NotifyIcon notifyIcon = new NotifyIcon();
            Stream resourceStream = GetResourceStream(new Uri("pack://application:,,,/img/logo.ico")).Stream;
            notifyIcon.Icon = new System.Drawing.Icon(resourceStream);

            // Left click hides the main window if it is visible, and otherwise restores and
            // activates it; any failure ends the app after a message box.
            notifyIcon.MouseClick += (sender, e) =>
            {
                try
                {
                    if (e.Button == MouseButtons.Left)
                    {
                        if (mainWindow.Visibility == Visibility.Visible)
                        {
                            mainWindow.Hide();
                        }
                        else
                        {
                            mainWindow.Activate();
                            mainWindow.Show();
                            mainWindow.WindowState = WindowState.Normal;
                        }
                    }
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(LocalizationUtility.GetString("WindowDisplayError"));
                    Application.Current.Shutdown();
                }
            };

            notifyIcon.Text = "zaltalor";

            // 创建托盘菜单
            ContextMenuStrip contextMenu = new ContextMenuStrip();

            showMain = new ToolStripMenuItem(LocalizationUtility.GetString("ShowHomePage"));
            reloadMenuItem = new ToolStripMenuItem(LocalizationUtility.GetString("VisitOfficialWebsite"));
            exitMenuItem = new ToolStripMenuItem(LocalizationUtility.GetString("ExitSoftware"));


            // Restores from minimized before showing, so a minimized window comes back at its
            // normal size.
            showMain.Click += (sender, e) =>
            {
                mainWindow.WindowState = WindowState.Normal;
                mainWindow.Show();
            };
            // Opens the site through the shell so the default browser handles it; any launch
            // failure is ignored.
            reloadMenuItem.Click += (sender, e) =>
            {
                try
                {
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = "https://www.widgetdesk.example",
                        UseShellExecute = true
                    });
                }
                catch (Exception ee)
                {
                }
            };



            exitMenuItem.Click += (sender, e) =>
            {
                Application.Current.Shutdown();
            };

            // Menu order follows these Add calls: website, show, exit.
            contextMenu.Items.Add(reloadMenuItem);
            contextMenu.Items.Add(showMain);
            contextMenu.Items.Add(exitMenuItem);

            notifyIcon.ContextMenuStrip = contextMenu;
            notifyIcon.Visible = true;
        }

        /// <summary>
        /// Reports exceptions from any thread. The runtime still terminates the process after this
        /// handler returns.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, System.UnhandledExceptionEventArgs e)
        {
            Exception ex=e.ExceptionObject as Exception;
            if (ex!=null)
            {
                MessageBox.Show($"异常：{ex.Message}", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Marking the exception handled stops WPF's default crash. The app then shuts down
        /// explicitly once the message is closed.
        /// </summary>
        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            e.Handled = true;
            MessageBox.Show($"异常：{e.Exception.Message}", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
            this.Shutdown();
        }

        /// <summary>
        /// Expects the WebView2 bootstrapper next to the executable; if it is missing, only its
        /// path is reported.
        /// </summary>
        private void InstallWebView2()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MicrosoftEdgeWebview2Setup.exe");
            if (File.Exists(path))
            {
                System.Diagnostics.Process.Start(path);
            }
            else
            {
                MessageBox.Show("文件不存在" + path);
            }
        }

        /// <summary>
        /// Showing restores the saved _oldLeft/_oldTop position, clamped inside rect, then animates
        /// and makes the window topmost. Hiding only records the flag, and the caller moves the
        /// window afterwards. Calling with false on a window that is already shown returns without
        /// any change.
        /// </summary>
        private void SetIsHide(bool isHide, Rectangle rect, MainWindow window
)
        {
            if (!isHide)
            {
                if (window._isHide == isHide)
                {
                    return;
                }
                // 创建动画
                double left = window._oldLeft;
                if (left < rect.Left)
                {
                    left = rect.Left;
                }
                else if (left + window.ActualWidth > rect.Right)
                {
                    left = rect.Right - window.ActualWidth;
                }

                double top = window._oldTop;
                if (top + window.ActualHeight > rect.Bottom)
                {
                    top = rect.Bottom - window.ActualHeight;
                }
                if (top < rect.Top)
                {
                    top = rect.Top;
                }

                window.Left = left;
                window.Top = top;
                window.StartWindowAnimation(1);

                window.setTopmostValue(true);
                LogUtil.i(window.dialogEntity?.id + "置顶");
            }
            window._isHide = isHide;
        }

        /// <summary>
        /// Maps common DPI values to scale factors, e.g. 120 gives 1.25; any unlisted value such as
        /// 110 falls back to 1.0.
        /// </summary>
        private double GetDpi(float dpi)
        {
            if (dpi == 96)
                return 1.0;
            if (dpi == 120)
                return 1.25;
            if (dpi == 144)
                return 1.5;
            if (dpi == 192)
                return 2.0;
            return 1.0;
        }

        /// <summary>
        /// 添加鼠标监听
        /// </summary>
        public void AddMouseHookFunction()
        {
            if (!isAddMouseHook)
            {
                isAddMouseHook = true;

                using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
                {
                    _dpiX = GetDpi(graphics.DpiX);
                    _dpiY = GetDpi(graphics.DpiY);
                }
                _hook = new WindowAutoHide.MouseHook(_dpiX, _dpiY);
                _hook.OnMouseActivity += HookOnOnMouseActivity;
                _hook.Start();
            }
            else
            {
                windowsAppProcedure.util.LogUtil.i("已添加鼠标监听，不重发监听");
            }

        }

        /// <summary>
        /// Converts the all-monitor area from pixels by the DPI factors, e.g. a 3840x2160 virtual
        /// screen at 1.5 becomes 2560x1440.
        /// </summary>
        public Rectangle GetVirtualScreen()
        {
            Rectangle v = SystemInformation.VirtualScreen;
            Rectangle rect = new Rectangle((int)(v.Left / _dpiX),
                (int)(v.Top / _dpiX),
                (int)(v.Width / _dpiX),
                (int)(v.Height / _dpiY));
            return rect;
        }

        /// <summary>
        /// Each mouse event is dropped early if auto-hide is off, a game is running, or TEMP_STOP
        /// is set. Otherwise every widget window is checked either to reappear (when hidden and the
        /// cursor hits its edge) or to hide.
        /// </summary>
        private void HookOnOnMouseActivity(object sender, MouseEventArgs e)
        {
            if (!enable_Auto_Hide)
            {
                return;
            }

            if (gameStopAutoHide)
            {
                return;
            }

            if (TEMP_STOP)
            {
                return;
            }

            Rectangle rect = GetVirtualScreen();
            foreach (KeyValuePair<string, MainWindow> pair in windowMap)
            {
                MainWindow window = pair.Value;
                // Windows without a dialogEntity are always included; others only when their style
                // enables auto-hide.
                if (window.dialogEntity == null || window.dialogEntity.widgetStyleConfig.autoHideDialog)
                {
                    if (window.stopAutoHide)
                    {
                        continue;
                    }

                    if (window._isHide)
                    {
                        if (CheckMouseIsWindowBorder(e, rect, window))
                        {
                            SetIsHide(false, rect, window);
                        }
                    }
                    else
                    {
                        // A move (Delta 0) while _isNoticefyShow is set only arms _isCanSet and
                        // ends this event's processing for all remaining windows.
                        if (e.Delta == 0 && _isNoticefyShow && !_isCanSet)//挪动了
                        {
                            _isCanSet = true;
                            return;
                        }
                        // A scroll after that arming clears _isNoticefyShow and runs the hide
                        // check at once.
                        if ((e.Delta == 1 || e.Delta == 2) && _isNoticefyShow && _isCanSet)//滚动了
                        {
                            _isNoticefyShow = false;
                            CheckIsHide(e, rect, window);
                            return;
                        }

                        // Without the notice state, only mouse moves (Delta 0) trigger the hide
                        // check; scroll events are ignored.
                        if (e.Delta == 0)
                        {
                            CheckIsHide(e, rect, window);
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Returns true when the cursor touches the top, left or right screen edge and also lies
        /// over the hidden window's span along that edge. For example, at scale 2.5 a raw X of 3000
        /// becomes 1200 before comparing. The result is also stored in SCREEN_EDGE_FOCUS.
        /// </summary>
        private bool CheckMouseIsWindowBorder(MouseEventArgs e, Rectangle rect, MainWindow window)
        {
            int mouseX = e.X;
            int mouseY = e.Y;
            double width = window.ActualWidth;
            double height = window.ActualHeight;
            double top = window.Top;
            double left = window.Left;
            double border = _border;
            float scale = 1.0f;
            if (SREEN_SCALE_CHANE)
            {
                scale = SREEN_SCALE;
                mouseX = (int)(mouseX / scale);
                mouseY = (int)(mouseY / scale);
            }
            if (mouseY - border <= rect.Top                                                         //触发上边 临界
                && (mouseX >= left) && (mouseX <= (left + width))
                && mouseY > top
                && mouseY < (top + height)
               )
            {
                SCREEN_EDGE_FOCUS = true;
                return true;
            }
            else if (mouseX - border <= rect.Left
               && (mouseY >= top) && (mouseY <= (top + height))
               && mouseX > left
               && mouseX < (left + width))
            {
                SCREEN_EDGE_FOCUS = true;
                return true;
            }
            else if (left > rect.Left + border && mouseX + border >= rect.Right / scale
                && (mouseY >= top) && (mouseY <= (top + height))
                && mouseX > left
                && mouseX < (left + width))
            {
                SCREEN_EDGE_FOCUS = true;
                return true;
            }


            // Reached when no edge matched, so the stored edge state is cleared.
            SCREEN_EDGE_FOCUS = false;


            return false;
        }

        /// <summary>
        /// If the cursor, after scaling and clamping to the screen, is inside the window, nothing
        /// hides. Otherwise the first edge the window is within _border of (top, then left, then
        /// right) decides where it docks.
        /// </summary>
        private void CheckIsHide(MouseEventArgs e, Rectangle rect, MainWindow window)
        {
            //不在窗体范围就隐藏窗体 
            int mouseX = e.X;
            int mouseY = e.Y;
            float scale = 1.0f;
            if (SREEN_SCALE_CHANE)
            {
                scale = SREEN_SCALE;
                mouseX = (int)(mouseX / scale);
                mouseY = (int)(mouseY / scale);
            }
            // Clamping keeps a cursor off the virtual screen from counting as outside a window
            // that sits flush against the edge.
            if (mouseX < rect.Left)
            {
                mouseX = rect.Left;
            }
            if (mouseX > rect.Right / scale)
            {
                mouseX = (int)(rect.Right / scale);
            }
            if (mouseY < rect.Top)
            {
                mouseY = rect.Top;
            }
            if (mouseY > rect.Bottom)
            {
                mouseY = rect.Bottom;
            }

            if (mouseX >= window.Left && mouseX <= window.Left + window.ActualWidth
                && mouseY >= window.Top && mouseY <= window.Top + window.ActualHeight)
            {
                _isNoticefyShow = false;
                return;
            }

            else if (!_isNoticefyShow)//没有通知，才进行贴边
            {
                if (window.Top - _border < rect.Top)
                {
                    LogUtil.i("顶部判断");
                    SetIsHide
                    (true, rect, window);
                    // The top edge is saved as the restore position before UpdateLeft slides the
                    // window up out of view.
                    window._oldTop = rect.Top;
                    UpdateLeft(rect, window);
                }
                else if (window.Left - _border < rect.Left)
                {
                    SetIsHide(true, rect, window);
                    window._oldLeft = rect.Left;
                    // Only _borderHeight of the window stays on screen, e.g. width 300 and
                    // rect.Left 0 give Left = -295.
                    window.Left = rect.Left - window.ActualWidth + _borderHeight;
                    UpdateTop(rect, window);
                }
                else if (window.Left + window.ActualWidth + _border > rect.Right / scale)//border屏幕边界容错
                {
                    SetIsHide(true, rect, window);
                    // For right docking with rect.Right 1920 at scale 1 and width 300, the restore
                    // Left is 1620 and the hidden Left is 1915.
                    window._oldLeft = rect.Right / scale - window.ActualWidth;
                    window.Left = rect.Right / scale - _borderHeight;
                    UpdateTop(rect, window);
                }
            }
        }

        /// <summary>
        /// Clamps the horizontal position inside the screen and keeps it as the restore position.
        /// It then moves the window up so only _borderHeight of its bottom remains visible.
        /// </summary>
        private void UpdateLeft(Rectangle rect, MainWindow window)
        {
            double left = window.Left;
            if (left < rect.Left)
            {
                left = rect.Left;
            }
            else if (left + window.ActualWidth > rect.Right)
            {
                left = rect.Right - window.ActualWidth;
            }

            window.Top = rect.Top - window.ActualHeight + _borderHeight;
            window._oldLeft = left;
            window.Left = left;
        }

        /// <summary>
        /// Clamps the vertical position inside the screen, keeping the window's bottom on screen
        /// first and its top second, and saves the result as both the restore and the current Top.
        /// </summary>
        private void UpdateTop(Rectangle rect, MainWindow window)
        {
            double top = window.Top;
            if (top + window.ActualHeight > rect.Bottom)
            {
                top = rect.Bottom - window.ActualHeight;
            }
            if (top < rect.Top)
            {
                top = rect.Top;
            }

            window._oldTop = top;
            window.Top = window._oldTop;
        }
    }
}

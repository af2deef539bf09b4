/*
 * Static helpers for the widget window: color-string parsing, idle time, default placement, app
 * name, wallpaper, CPU and memory readouts and an OS build check. updateDialogStyle is the central
 * path: it applies a WidgetDialogEntity's style to a MainWindow, comparing most settings with the
 * entity kept in mainWindow.dialogEntity and calling the window's setters only for those that
 * changed. It then stores the new entity and shows the window, so call order matters: each call
 * compares against the item of the call before. supportRadiusAcrylic is static state that this
 * method reads.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Newtonsoft.Json;
using ClassScheduler.WPF.Utils;
using windowsAppProcedureCore.entity;
using System.Diagnostics;
namespace windowsAppProcedure.util
{
    class GlobalUtil
    {
        public static string jsCode;

        /// <summary>
        /// When false, updateDialogStyle skips setRadius entirely and leaves the window's corners
        /// as they were.
        /// </summary>
        public static bool supportRadiusAcrylic;

        /// <summary>
        /// CharSet.Auto marshals lpvParam as a Unicode string on current Windows, so SetWallpaper
        /// can pass paths with non-ASCII characters.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int SystemParametersInfo(int uAction, int uParam, string lpvParam, int fuWinIni);

        private const int SPI_SETDESKWALLPAPER = 20;
        /// <summary>
        /// SetWallpaper combines these two flags: the first writes the setting to the user profile,
        /// the second broadcasts the change to other windows.
        /// </summary>
        private const int SPIF_UPDATEINIFILE = 0x01;
        private const int SPIF_SENDCHANGE = 0x02;

        [DllImport("user32.dll")]
        public static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

        /// <summary>
        /// Windows requires cbSize to hold the struct size, 8 bytes, before the call, which
        /// GetIdleTime sets.
        /// </summary>
        public struct LASTINPUTINFO
        {
            public uint cbSize;
            public uint dwTime;
        }

        /// <summary>
        /// Milliseconds since the last keyboard or mouse input: Environment.TickCount minus the
        /// input tick reported by Windows; with TickCount 50000 and dwTime 42000 the result is
        /// 8000.
        /// </summary>
        public static int GetIdleTime()
        {
            LASTINPUTINFO lastInput = new LASTINPUTINFO();
            lastInput.cbSize = (uint)Marshal.SizeOf(typeof(LASTINPUTINFO));
            GetLastInputInfo(ref lastInput);
            return Environment.TickCount - (int)lastInput.dwTime;
        }

        /// <summary>
        /// Accepts rgb(r,g,b), rgba(r,g,b,a) with an integer or decimal alpha, or #RRGGBB with two
        /// optional extra hex digits; any other string, or a parse failure, gives white, and the
        /// returned color is always opaque.
        /// </summary>
        public static Color RgbaToColor(string color)
        {
            // Anchored and case-sensitive: no spaces right after the opening or before the closing
            // parenthesis, uppercase RGB fails, and negative numbers never match.
            Match rgbaMatch = Regex.Match(color, @"^rgba?\((\d+),\s*(\d+),\s*(\d+)(?:,\s*(\d+|\d*\.\d+))?\)$");

            Color colorObject;

            if (rgbaMatch.Success)
            {
                try
                {
                    // \d+ can exceed int range, such as a twelve-digit component, and then
                    // int.Parse throws and the catch returns white.
                    int red = int.Parse(rgbaMatch.Groups[1].Value);
                    int green = int.Parse(rgbaMatch.Groups[2].Value);
                    int blue = int.Parse(rgbaMatch.Groups[3].Value);
                    double alpha = 1.0;

                    if (rgbaMatch.Groups[4].Success)
                    {
                        alpha = double.Parse(rgbaMatch.Groups[4].Value);
                        alpha = Math.Max(0.0, Math.Min(1.0, alpha));
                    }

                    // Components are clamped rather than rejected: rgb(300, 20, 20) gives 255, 20,
                    // 20.
                    red = Math.Max(0, Math.Min(255, red));
                    green = Math.Max(0, Math.Min(255, green));
                    blue = Math.Max(0, Math.Min(255, blue));

                    colorObject = Color.FromRgb((byte)red, (byte)green, (byte)blue);
                }
                catch (Exception ex)
                {
                    colorObject = Color.FromRgb(255, 255, 255);
                }
            }
            else
            {
                // Only six or eight hex digits after #; with eight, the first six are read as
                // RRGGBB, so #FF000080 gives red, and #FFF does not match.
                Match hexMatch = Regex.Match(color, @"^#([0-9A-Fa-f]{6})([0-9A-Fa-f]{2})?$");

                if (hexMatch.Success)
                {
                    try
                    {
                        string hexColor = hexMatch.Groups[1].Value;
                        string alphaHex = hexMatch.Groups[2].Success ? hexMatch.Groups[2].Value : "FF";

                        int red = int.Parse(hexColor.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                        int green = int.Parse(hexColor.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                        int blue = int.Parse(hexColor.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
                        int alpha = int.Parse(alphaHex, System.Globalization.NumberStyles.HexNumber);

                        colorObject = Color.FromRgb((byte)red, (byte)green, (byte)blue);
                    }
                    catch (Exception ex)
                    {
                        colorObject = Color.FromRgb(255, 255, 255);
                    }
                }
                else
                {
                    // Reached for strings that fit neither pattern, such as a color name like red.
                    return Color.FromRgb(255, 255, 255);
                }
            }

            return colorObject;
        }


        /// <summary>
        /// If the window is hidden or already in OBS mode and the item asks for OBS, it is set up
        /// with the item's title, background and bounds and shown at once, skipping every later
        /// step; otherwise control falls to the general path. There, on the first call dialogEntity
        /// is null, so acrylic, join-desktop, lock and bottom-most are all applied while the scale
        /// step is skipped.
        /// </summary>
        public static void updateDialogStyle(windowsAppProcedureCore.MainWindow mainWindow, WidgetDialogEntity item, bool setLocation)
        {
            if (!mainWindow.IsVisible || mainWindow.isObsModel)
            {
                if (item !=null && item.widgetStyleConfig !=null)
                {
                    if (true == item.widgetStyleConfig.isObs)
                    {
                        // Once set, isObsModel makes later calls test the OBS case again even
                        // while the window is visible.
                        mainWindow.isObsModel = true;                        
                        LogUtil.i("窗口背景颜色："+item.widgetStyleConfig.bgColor);
                        mainWindow.Title = item.title;                       
                        if (new System.Windows.Interop.WindowInteropHelper(mainWindow).Handle == IntPtr.Zero)
                        {                           
                            // AllowsTransparency can only be changed before the window's handle is
                            // created by its first Show; WPF throws afterwards, even once it is hidden.
                            mainWindow.AllowsTransparency = false;                            
                        }
                        // bgColor goes through RgbaToColor, so an unrecognised string gives a
                        // white background.
                        mainWindow.Background = new SolidColorBrush(RgbaToColor(item.widgetStyleConfig.bgColor));                      
                        mainWindow.dialogEntity = item;
                        mainWindow.ShowInTaskbar = false;
                        //设置初始位置
                        if (setLocation)
                        {
                            mainWindow.Left = item.content_bounds.x;
                            mainWindow.Top = item.content_bounds.y;
                            mainWindow.Width = item.content_bounds.width;
                            mainWindow.Height = item.content_bounds.height;
                        }
                        mainWindow.Show();
                        return;
                    }
                }
            }
            else
            {
                LogUtil.i("窗口已经显示");
            }
            // Reached for visible windows outside OBS mode and for any item that does not request
            // OBS.
            mainWindow.stopAutoHide = false;
            //设置初始位置
            if (setLocation)
            {               
                mainWindow.Left = item.content_bounds.x;                
                mainWindow.Top = item.content_bounds.y;               
                mainWindow.Width = item.content_bounds.width;               
                mainWindow.Height = item.content_bounds.height;
            }
         
            // Scaling keeps the window's centre: old scale 1, new 1.5 and a 280x400 window give
            // changeScale 1.5, added halves of 70 and 100, a 420x600 window and Left and Top moved
            // by -70 and -100.
            if(mainWindow.dialogEntity !=null && item.widgetStyleConfig.widgetScale != mainWindow.dialogEntity.widgetStyleConfig.widgetScale)
            {
                float changeScale = item.widgetStyleConfig.widgetScale / mainWindow.dialogEntity.widgetStyleConfig.widgetScale;
                double computeAddWidth = (mainWindow.Width * changeScale - mainWindow.Width) / 2;
                double computeAddHeight = (mainWindow.Height * changeScale - mainWindow.Height) / 2;
                mainWindow.Width = mainWindow.Width * changeScale;
                mainWindow.Height = mainWindow.Height * changeScale;
                mainWindow.Left = mainWindow.Left - computeAddWidth;
                mainWindow.Top = mainWindow.Top - computeAddHeight;
                // MinWidth follows the new scale, for example 255 at scale 1 and 382.5 at 1.5.
                mainWindow.MinWidth = 255 * item.widgetStyleConfig.widgetScale;
            }
          
            // Windows that are not topmost are put under the desktop view on every call, not only
            // when a setting changes.
            if (!mainWindow.topmostValue)
            {
                mainWindow.setParentDefView();
            }
         
            if (mainWindow.dialogEntity == null ||  item.widgetStyleConfig.acrylic != mainWindow.dialogEntity.widgetStyleConfig.acrylic)
            {
                if (item.widgetStyleConfig.acrylic)
                {
                    LogUtil.i(item.id + "设置背景虚化");
                    mainWindow.setBlur();
                }
                else
                {
                    LogUtil.i(item.id + "取消背景虚化");
                    mainWindow.setNoBlur();
                }
            }

            
            // Corners are set on every call when supported; rounding needs acrylic too, so radius
            // without acrylic turns it off.
            if (supportRadiusAcrylic)
            {
                if (item.widgetStyleConfig.radius && item.widgetStyleConfig.acrylic)
                {
                    mainWindow.setRadius(true);
                    
                }
                else
                {
                    mainWindow.setRadius(false);
                   
                }
            }
         
            // Joining the desktop passes a background string with alpha 00, leaving it passes one
            // with alpha 01; set_bottom_ed records which one was applied.
            if (mainWindow.dialogEntity == null || item.widgetStyleConfig.joinDesktop != mainWindow.dialogEntity.widgetStyleConfig.joinDesktop)
            {
                if (item.widgetStyleConfig.joinDesktop == true)
                {
                    LogUtil.i(item.id + "设置融入桌面");
                    mainWindow.SetBackground("#00000000");
                    mainWindow.set_bottom_ed = true;
                }
                else
                {
                    mainWindow.SetBackground("#01000000");
                    LogUtil.i(item.id + "取消融入桌面");
                    mainWindow.set_bottom_ed = false;
                }
            }
         
            if (mainWindow.dialogEntity == null || item.widgetStyleConfig.lockWidgetDialog != mainWindow.dialogEntity.widgetStyleConfig.lockWidgetDialog)
            {
                LogUtil.i("设置窗口锁定" + item.widgetStyleConfig.lockWidgetDialog);
                mainWindow.setLock(item.widgetStyleConfig.lockWidgetDialog);
            }
         
            // Leaving bottom-most calls undoSetWindowBottom only when the previous entity had it
            // on; with no previous entity and bottomMost false nothing is done.
            if (mainWindow.dialogEntity == null || item.widgetStyleConfig.bottomMost != mainWindow.dialogEntity.widgetStyleConfig.bottomMost)
            {
                if (item.widgetStyleConfig.bottomMost == true)
                {
                    LogUtil.i(item.id + "设置置底");
                    mainWindow.SetBottom();
                    mainWindow.setBottomAlWays();
                    
                }
                else if (mainWindow.dialogEntity != null && mainWindow.dialogEntity.widgetStyleConfig != null && mainWindow.dialogEntity.widgetStyleConfig.bottomMost == true)
                {
                    LogUtil.i(item.id + "取消置底");
                    mainWindow.undoSetWindowBottom();
                }
            }
            // Stored only after all comparisons so the next call compares against this item.
            mainWindow.dialogEntity = item;
            LogUtil.i("窗口大小"+mainWindow.Width.ToString() +","+mainWindow.Height.ToString());
            mainWindow.Show();
        }


        /// <summary>
        /// Default bounds are 280 wide, 100 down from the top, with the right edge 100 in from the
        /// primary screen's right side; the default widget gets 80% of screen height, others 40%.
        /// On a 1920x1080 screen: x 1540, y 100, height 864 or 432. A null dialogId throws at
        /// Equals.
        /// </summary>
        public static windowsAppProcedureCore.entity.Content_Bounds getDefaultDialogLocation(string dialogId)
        {
            double screenHeight = SystemParameters.PrimaryScreenHeight;
            double screenWidth = SystemParameters.PrimaryScreenWidth;
            var location = new windowsAppProcedureCore.entity.Content_Bounds();
            location.width = 280;
            if (dialogId.Equals(windowsAppProcedureCore.App.default_widget_key))
            {
                location.height = screenHeight * 0.8;
            }
            else
            {
                location.height = screenHeight * 0.4;
            }
            location.x = screenWidth - (location.width + 100);
            location.y = 100;
            return location;
        }


        /// <summary>
        /// Uses the entry assembly's AssemblyTitle and falls back to the assembly's simple name
        /// when the title is missing or empty.
        /// </summary>
        public static string getAppName()
        {
            Assembly executingAssembly = Assembly.GetEntryAssembly();
            // 获取程序集属性中的程序名称
            string productName = ((AssemblyTitleAttribute)Attribute.GetCustomAttribute(executingAssembly, typeof(AssemblyTitleAttribute)))?.Title;

            if (string.IsNullOrEmpty(productName))
            {
                // 如果无法获取到产品名称，则返回程序集的名称
                productName = executingAssembly.GetName().Name;
            }
            return productName;
        }

        /// <summary>
        /// Runs the blocking SystemParametersInfo call on a thread-pool thread, so the caller's
        /// thread returns at the await while Windows applies the image.
        /// </summary>
        public static async void SetWallpaper(string imagePath)
        {
            await Task.Run(() =>
            {
                int result = SystemParametersInfo(SPI_SETDESKWALLPAPER, 0, imagePath, SPIF_UPDATEINIFILE | SPIF_SENDCHANGE);
                return result != 0;
            });
        }

        /// <summary>
        /// 获取内存占用
        /// </summary>
        /// <returns></returns>
        public static async Task<string> GetMemoryUsageAsync()
        {
            // 获取进程总内存占用（以MB为单位）
            double totalMemoryUsage = GC.GetTotalMemory(false) / 1024.0 / 1024.0;

            // 模拟异步操作
            return await Task.FromResult($"Memory Usage: {totalMemoryUsage:F2} MB");
        }

        /// <summary>
        /// 获取CPU 占用
        /// </summary>
        /// <returns></returns>
        public static async Task<string> getCpuUsage()
        {
            // The first NextValue of a rate counter always returns 0, so two samples one second
            // apart are needed; the second is awaited, not slept, and the counter is disposed.
            using (PerformanceCounter cpuCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total"))
            {
                cpuCounter.NextValue();
                await Task.Delay(1000);
                // The raw float is followed directly by %, so the number of decimals is not fixed,
                // for example 12.345678%.
                return cpuCounter.NextValue() + "%";
            }
        }

        /// <summary>
        /// 获取CPU 占用
        /// </summary>
        /// <returns></returns>
        public static async Task<string> GetCpuUsageAsync()
        {
            // Same two-sample measurement as getCpuUsage; only the output format differs, two
            // decimals as in CPU Usage: 12.35%.
            using (PerformanceCounter cpuCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total"))
            {
                cpuCounter.NextValue();
                await Task.Delay(1000);
                float cpuUsage = cpuCounter.NextValue();

                return await Task.FromResult($"CPU Usage: {cpuUsage:F2}%");
            }
        }

        /// <summary>
        /// 获取温度
        /// 目前无法实现
        /// </summary>
        /// <returns></returns>
        public static async Task<string> GetComputerTemperatureAsync()
        {          

            // 生成随机温度值（示例）
            double temperature = new Random().Next(30, 80);

            return await Task.FromResult($"Temperature: {temperature:F2} °C");
        }




      

        /// <summary>
        /// True on Windows version 10.0.22000 and later; the comparison uses whole Version values,
        /// so 10.0.19045 gives false.
        /// </summary>
        public static bool checkSupportRadiusAcrylic()
        {
            Version osVersion = Environment.OSVersion.Version;

            // 构建版本字符串
            Version version = new Version(10, 0, 22000);

            if (osVersion >= version )
            {
                return true;
            }
            return false;
        }
    }
}

using System.Linq;
using System.Windows;

namespace windowsAppProcedureCore.util
{
    public static class AutoStartHelper
    {
        /// <summary>
        /// 开机自启动项传入的参数
        /// </summary>
        public const string AUTO_START_ARG = "--autostart";

        /// <summary>
        /// 从工程启动时传入的参数
        /// </summary>
        public const string PROJECT_START_ARG = "--project";

        public static bool isAutoStart(StartupEventArgs e)
        {
            return e.Args.Contains(AUTO_START_ARG);
        }

        public static bool isProjectStart(StartupEventArgs e)
        {
            return e.Args.Contains(PROJECT_START_ARG);
        }
    }
}

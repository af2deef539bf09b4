using System.Globalization;
using System.Reflection;
using System.Resources;

namespace windowsAppProcedureCore.util
{
    public static class LocalizationUtility
    {
        private static ResourceManager resourceManager;

        public static void Initialize(string baseName, Assembly assembly)
        {
            resourceManager = new ResourceManager(baseName, assembly);
        }

        public static string GetString(string key)
        {
            return resourceManager.GetString(key, CultureInfo.CurrentUICulture);
        }
    }
}

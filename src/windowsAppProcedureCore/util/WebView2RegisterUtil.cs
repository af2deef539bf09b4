using Microsoft.Web.WebView2.Core;

namespace windowsAppProcedureCore.util
{
    public static class WebView2RegisterUtil
    {
        public static bool isInstallWebView2()
        {
            try
            {
                return !string.IsNullOrEmpty(CoreWebView2Environment.GetAvailableBrowserVersionString());
            }
            catch (WebView2RuntimeNotFoundException)
            {
                return false;
            }
        }
    }
}

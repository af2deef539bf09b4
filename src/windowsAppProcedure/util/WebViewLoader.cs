/*
 * Wraps a WinForms WebView2 control, keeping the reference passed to its constructor.
 */
using Microsoft.Web.WebView2.WinForms;

namespace windowsAppProcedure.util
{
    public class WebViewLoader
    {
        private WebView2 webView;

        public WebViewLoader(WebView2 webView)
        {
            this.webView = webView;
        }
        
    }
}

/*
 * Extension methods that set up and police a WPF WebView2 control hosting the app's bundled web
 * UI. initDefaultConfig is the entry point: it creates the browser environment, wires download
 * handling, request interception (fitlerUrl), iframe rules, error reporting and post-navigation
 * integrity checks, then navigates. Every failure is reported through one Action<bool, string>
 * callback, whose message carries a hex code. The static fileHashes table and
 * lastResourceCheckTime are shared by the interception handler and by CheckHtmlFile. The handlers
 * also read App and GlobalUtil state (resource maps, debug and hosting flags, cached script).
 */
namespace WebView2Extension
{
    using Microsoft.Toolkit.Uwp.Notifications;
    using Microsoft.Web.WebView2.Core;
    using Microsoft.Web.WebView2.Wpf;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Net.NetworkInformation;
    using System.Security.Cryptography;
    using System.Text;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Forms;
    using System.Windows.Media;
    using windowsAppProcedure.util;
    using windowsAppProcedureCore;
    using windowsAppProcedureCore.EX;
    using windowsAppProcedureCore.entity;
    using windowsAppProcedureCore.util;

    /// <summary>
    /// All members are static, so the hash table and throttle timestamp are shared by every
    /// WebView2 instance these methods are applied to.
    /// </summary>
    public static class WebView2Extensions
    {
        /// <summary>
        /// The message holds a {code} placeholder that callers replace: 0x0001 and 0x0002 for a
        /// missing start file, 0x0003 for duplicate assets, 0x0005 for a missing verify.data and
        /// 0x0006 for a bad index.html hash.
        /// </summary>
        public static string Error_Msg = LocalizationUtility.GetString("LoadContentFailedWithCode");

        /// <summary>
        /// Used only for the 0x0004 asset integrity failure, with the same {code} placeholder as
        /// Error_Msg.
        /// </summary>
        public static string Error_Resource_Msg = LocalizationUtility.GetString("ReinstallProgramWithCode");

        public static Dictionary<string, string> fileHashes = new Dictionary<string, string>
        {
            { "index.html", "f48a2844d99ed0ad2917af488a193091" },
            { "verify.data", "06996ad47fa5351bbdaf4408649e441b" },
            { "app.css", "41521c397d7c3ecd0c6da7294d8f7990" },
            { "vendor.js", "08ca6c42762d50224a44b233784c79a8" },
            { "element-icons.ttf", "732389ded34cb9c52dd88271f1345af9" },
            { "element-icons.woff", "535877f50039c0cb49a6196a5b7517cd" },
            { "fontello.eot", "e73a0647198cfe970de0f003be95cc51" },
            { "fontello.ttf", "068ca2b316db98037bebdd1e4f1b9459" },
            { "fontello.svg", "9354499c2824248511adf85fdf8e4c37" },
            { "manifest.js", "92bd513ecd186a52ffec7f3c7869ffd1" },
            { "dark.css", "b16f36373705f62b1f4d3df6d155c24e" },
            { "light.css", "ddb5e7cf115800a0ba48064957a798d5" },
            { "highlight.pack.js", "2bc0d103d4e4c8a6b249f8741bae68c4" },
            { "solidity.min.js", "0d099037788dc36e919907c30fefd61e" },
            { "yul.min.js", "e0bf5fbdb1eca4d563f37209efe4598d" },
            { "github.css", "c049ce44f5836dc0288cf8555ad1671c" },
            { "native.css", "6b1060cd33bd53e5c5d6019e33c4c3e3" },
            { "zh_CN.js", "3d9488a2df253bc8939b289ee53a0f95" },
            { "ant.js", "1d2962805d2abd3ca50e93e5383bb21c" },
            { "lute.min.js", "bdc02953fadb4d856baed7b99d078db4" }
        };

        /// <summary>
        /// Unix milliseconds of the last full asset scan in CheckHtmlFile, used to skip scans that
        /// would repeat within 100 ms.
        /// </summary>
        public static long lastResourceCheckTime = 0L;

        /// <summary>
        /// Navigates an already initialized view again using the same rules as initDefaultConfig,
        /// reporting 0x0001 through the callback only when a local file is missing.
        /// </summary>
        public static void reloadUrl(this WebView2 webview, string url, Action<bool, string> callback)
        {
            // If the view is null or not yet initialized, nothing happens and the callback is not
            // invoked.
            if (webview != null && webview.CoreWebView2 != null)
            {
                // Both http and https addresses match this prefix and are loaded without any file
                // check.
                if (url.StartsWith("http"))
                {
                    webview.Source = new Uri(url);
                    return;
                }
                string[] urlParts = url.Split('#');
                if (System.IO.File.Exists(urlParts[0]))
                {
                    webview.Source = new Uri("file:///" + url);
                    return;
                }
                callback(false, Error_Msg.Replace("{code}", "0x0001"));
            }
        }

        /// <summary>
        /// Counts every file under the path, including all subdirectories.
        /// </summary>
        private static int GetFileCount(string path)
        {
            return new DirectoryInfo(path).GetFiles("*", SearchOption.AllDirectories).Length;
        }

        /// <summary>
        /// Intercepts every request made by the page's documents. It serves local icons, serves
        /// registered network-widget resources from memory or from the verified disk cache, and
        /// blocks local files outside the assets folder or with unknown hashes. Requests it leaves
        /// without a Response proceed normally.
        /// </summary>
        public static void fitlerUrl(this WebView2 webview, Action<bool, string> callback)
        {
            // Only these file names may be fetched from the /static/md_res/ path; anything else
            // there is answered with 403.
            string[] whiteList = new string[] { "dark.css", "light.css", "github.css", "native.css", "highlight.pack.js", "solidity.min.js", "yul.min.js", "zh_CN.js", "ant.js", "lute.min.js" };
            // The "*" pattern with Document source kinds makes the handler below see requests of
            // every resource type issued by documents.
            webview.CoreWebView2.AddWebResourceRequestedFilter("*", CoreWebView2WebResourceContext.All, CoreWebView2WebResourceRequestSourceKinds.Document);
            webview.CoreWebView2.WebResourceRequested += delegate (object sender, CoreWebView2WebResourceRequestedEventArgs e)
            {
                string requestUrl = e.Request.Uri;
                // Percent-escaped URLs are decoded first, so map lookups and prefix checks compare
                // against the plain form.
                if (requestUrl.Contains("%"))
                {
                    requestUrl = Uri.UnescapeDataString(requestUrl);
                }
                LogUtil.i("请求地址" + requestUrl);
                NetWidgetResource resource;
                // Icon requests carry a Base64-encoded local file path after the prefix, which
                // Base64Encoding.Decode turns back into the path to read.
                if (requestUrl.StartsWith("https://virtual_service/icon/"))
                {
                    long unixTimeMilliseconds = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                    LogUtil.i("返回本地图片");
                    string filePath = Base64Encoding.Decode(requestUrl.Replace("https://virtual_service/icon/", ""));
                    LogUtil.i("文件解码地址" + filePath);
                    if (System.IO.File.Exists(filePath))
                    {
                        // The extension test is case-sensitive, so a file ending in ".PNG" takes
                        // the shell-icon path below instead of being served raw.
                        if (filePath.EndsWith(".png") || filePath.EndsWith(".jpeg") || filePath.EndsWith(".jpg") || filePath.EndsWith(".gif"))
                        {
                            MemoryStream imageStream = new MemoryStream(System.IO.File.ReadAllBytes(filePath));
                            e.Response = webview.CoreWebView2.Environment.CreateWebResourceResponse(imageStream, 200, "OK", "Content-Type: image/*");
                            LogUtil.i("图片耗时：" + (DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - unixTimeMilliseconds));
                            return;
                        }
                        else
                        {
                            // Non-image files are shown by their associated icon, converted to
                            // bytes and labelled image/png. A null icon gives a 403 instead.
                            ImageSource fileIcon = FileUtil.GetFileIcon(filePath);
                            if (fileIcon == null)
                            {
                                LogUtil.i("文件图片获取失败" + filePath);
                                e.Response = webview.CoreWebView2.Environment.CreateWebResourceResponse(null, 403, "Forbidden", "Content-Type:image/png");
                                return;
                            }
                            byte[] buffer = FileUtil.ConvertImageToBytes(fileIcon);
                            MemoryStream iconStream = new MemoryStream(buffer);
                            e.Response = webview.CoreWebView2.Environment.CreateWebResourceResponse(iconStream, 200, "OK", "Content-Type:image/png");
                            LogUtil.i("耗时：" + (DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - unixTimeMilliseconds));
                            return;
                        }
                    }
                    else
                    {
                        LogUtil.i("文件不存在" + filePath);
                        // A missing file gets a 403 here, but there is no return, so the
                        // widget-resource lookup below still runs for this URL.
                        e.Response = webview.CoreWebView2.Environment.CreateWebResourceResponse(null, 403, "Forbidden", "Content-Type:image/png");
                    }
                }
                // Registered network-widget resources are keyed by the full, unescaped request
                // URL.
                App.netWidgetResourcesMap.TryGetValue(requestUrl, out resource);
                if (resource != null)
                {
                    LogUtil.i("命中资源" + requestUrl + ",注册类型是" + resource.analysisType);
                    // Type 0 carries its body inline in resource.content, which is served as UTF-8
                    // with the registered content type.
                    if (resource.analysisType == 0)
                    {
                        MemoryStream contentStream = new MemoryStream(Encoding.UTF8.GetBytes(resource.content));
                        e.Response = webview.CoreWebView2.Environment.CreateWebResourceResponse(contentStream, 200, "OK", "Content-Type: " + resource.contentType);
                        LogUtil.i("网络组件本地资源映射成功" + requestUrl);
                    }
                    else
                    {
                        // Only types 0 and 1 are handled; any other type returns and leaves the
                        // request to proceed normally.
                        if (resource.analysisType != 1)
                        {
                            return;
                        }
                        // Type 1 files are looked up in the per-user cache folder under
                        // virtualDir\net_widget\resource and named "{tag}.{type}", e.g. tag
                        // "chart" and type "js" gives chart.js.
                        string cacheDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "draravio_win_app_cache");
                        string fileName = resource.tag + "." + resource.type;
                        string resourcePath = Path.Combine(cacheDir, "virtualDir", "net_widget", "resource", fileName);
                        if (System.IO.File.Exists(resourcePath))
                        {
                            // The cached copy is served only when its MD5 equals the registered
                            // one. On a mismatch (code 0x001) or a missing file (code 0x002), no
                            // Response is set and the page is sent a notice with the first eight
                            // characters of the expected MD5, so resource.md5 must be at least
                            // eight characters long.
                            if (FileIntegrityChecker.CalculateMD5(resourcePath) == resource.md5)
                            {
                                // Scripts and stylesheets are read as text and re-encoded as
                                // UTF-8; every other type is streamed as raw bytes.
                                if (resource.type == "js" || resource.type == "css")
                                {
                                    MemoryStream resourceStream = new MemoryStream(Encoding.UTF8.GetBytes(System.IO.File.ReadAllText(resourcePath)));
                                    e.Response = webview.CoreWebView2.Environment.CreateWebResourceResponse(resourceStream, 200, "OK", "Content-Type: " + resource.contentType);
                                    LogUtil.i(requestUrl + "网络组件本地资源映射成功" + resourcePath);
                                }
                                else
                                {
                                    MemoryStream resourceStream = new MemoryStream(System.IO.File.ReadAllBytes(resourcePath));
                                    e.Response = webview.CoreWebView2.Environment.CreateWebResourceResponse(resourceStream, 200, "OK", "Content-Type: " + resource.contentType);
                                    LogUtil.i(requestUrl + "网络组件本地资源映射成功,文件流形式" + resourcePath);
                                }
                            }
                            else
                            {
                                App.SendMessageToJavaScript("notice", MainWindow.generalNotice("notice_net_widget_attach_error", new
                                {
                                    tag = resource.tag,
                                    md5 = resource.md5.Substring(0, 8),
                                    code = "0x001"
                                }));
                                LogUtil.i("网络组件本地资源映射失败" + resourcePath);
                            }
                        }
                        else
                        {
                            App.SendMessageToJavaScript("notice", MainWindow.generalNotice("notice_net_widget_attach_error", new
                            {
                                tag = resource.tag,
                                md5 = resource.md5.Substring(0, 8),
                                code = "0x002"
                            }));
                            LogUtil.i("网络组件本地资源映射失败，文件不存在" + resourcePath);
                        }
                    }
                }
                else
                {
                    // Local file requests that are not registered widget resources must lie inside
                    // the assets folder.
                    if (requestUrl.StartsWith("file://"))
                    {
                        string assetsUrl = "file:///" + App.ASSETS_PATH.Replace("\\", "/");
                        LogUtil.i("基础地址" + assetsUrl);
                        if (!requestUrl.StartsWith(assetsUrl))
                        {
                            e.Response = webview.CoreWebView2.Environment.CreateWebResourceResponse(null, 403, "Forbidden", "Content-Type: text/plain");
                            if (App.isDebug)
                            {
                                LogUtil.i(requestUrl);
                                System.Windows.MessageBox.Show("请求出错！！");
                            }
                        }
                        else
                        {
                            // Removing the scheme yields a forward-slash path such as
                            // "C:/app/assets/app.css", which File.Exists accepts on Windows.
                            string assetsFilePath = requestUrl.Replace("file:///", "");
                            if (System.IO.File.Exists(assetsFilePath))
                            {
                                string md5 = FileIntegrityChecker.CalculateMD5(assetsFilePath);
                                // The file's MD5 is compared against the values of fileHashes
                                // only, so it passes if it matches any listed asset regardless of
                                // its own name. Missing files are only logged and the request goes
                                // ahead.
                                if (!fileHashes.ContainsValue(md5))
                                {
                                    e.Response = webview.CoreWebView2.Environment.CreateWebResourceResponse(null, 403, "Forbidden", "Content-Type: text/plain");
                                    if (App.isDebug)
                                    {
                                        System.Windows.MessageBox.Show("文件异常");
                                    }
                                    // Only a rejected index.html reports 0x0006 to the caller,
                                    // because that is the page whose failure leaves nothing to
                                    // show; other rejected assets are just blocked.
                                    if (assetsFilePath.EndsWith("assets/index.html"))
                                    {
                                        callback(false, Error_Msg.Replace("{code}", "0x0006"));
                                    }
                                    LogUtil.i(assetsFilePath + "的md5不符合要求" + md5);
                                }
                            }
                            else
                            {
                                LogUtil.i("文件不存在" + assetsFilePath);
                            }
                        }
                    }
                    if (requestUrl.Contains("/static/md_res/"))
                    {
                        bool isAllowed = false;
                        foreach (string allowedName in whiteList)
                        {
                            // The suffix test uses the raw request URI, not the unescaped
                            // requestUrl used elsewhere in this handler.
                            if (e.Request.Uri.EndsWith(allowedName))
                            {
                                isAllowed = true;
                            }
                        }
                        if (!isAllowed)
                        {
                            LogUtil.i("禁止的" + requestUrl);
                            e.Response = webview.CoreWebView2.Environment.CreateWebResourceResponse(null, 403, "Forbidden", "Content-Type: text/plain");
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Closes the built-in download dialog whenever WebView2 opens it, so only the save dialog
        /// from addCustomDownloadFunction is seen.
        /// </summary>
        public static void hideDefaultDownload(this WebView2 webview)
        {
            webview.CoreWebView2.IsDefaultDownloadDialogOpenChanged += delegate
            {
                if (webview.CoreWebView2.IsDefaultDownloadDialogOpen)
                {
                    webview.CoreWebView2.CloseDefaultDownloadDialog();
                }
            };
        }

        /// <summary>
        /// Lets the user choose a save location for each download. The deferral keeps WebView2
        /// waiting until the dialog has been answered.
        /// </summary>
        public static void addCustomDownloadFunction(this WebView2 webview)
        {
            webview.CoreWebView2.DownloadStarting += delegate (object sender, CoreWebView2DownloadStartingEventArgs e)
            {
                // The event must be raised on a thread with a SynchronizationContext, since
                // Current is used without a null check.
                CoreWebView2Deferral deferral = e.GetDeferral();
                // Posting defers the modal dialog until after the event handler returns, and
                // disposing the deferral at the end of the using block lets WebView2 continue with
                // the chosen path or the cancellation.
                System.Threading.SynchronizationContext.Current.Post(delegate
                {
                    using (deferral)
                    {
                        Trace.WriteLine("download starting");
                        SaveFileDialog saveFileDialog = new SaveFileDialog
                        {
                            Filter = "*.*|*.*",
                            FileName = e.ResultFilePath
                        };
                        LogUtil.i("保存路径" + e.ResultFilePath);
                        // Closing the dialog without OK cancels the download entirely.
                        if (saveFileDialog.ShowDialog() != DialogResult.OK)
                        {
                            LogUtil.i("下载进度" + e.DownloadOperation?.ToString());
                            e.Cancel = true;
                        }
                        else
                        {
                            e.ResultFilePath = saveFileDialog.FileName;
                            LogUtil.i("文件下载完成：" + e.ResultFilePath);
                            // Explorer is opened with the file selected as soon as the path is
                            // chosen, while the download itself is still starting.
                            Process.Start("explorer.exe", "/select,\"" + e.ResultFilePath + "\"");
                        }
                    }
                }, null);
            };
        }

        /// <summary>
        /// Does nothing but log when the view already has a core or a source. Otherwise it creates
        /// an environment whose user data lives in the per-user cache folder. It then installs
        /// every handler and setting before the first navigation, so the first document is already
        /// filtered, checked and given myApi.
        /// </summary>
        public static async Task initDefaultConfig(this WebView2 webview, bool isMain, string url, WebApiObject ob, Action<bool, string> callback)
        {
            LogUtil.i("加载地址" + url);
            if (webview.CoreWebView2 == null && webview.Source == null)
            {
                string browserArguments = "--enable-features=\"msWebView2EnableDraggableRegions\"";
                // Same-origin protection is switched off only while debugging.
                if (App.isDebug)
                {
                    browserArguments += " --disable-web-security";
                }
                // Only the additional browser arguments are customised; the other constructor
                // values are passed as null or false.
                CoreWebView2EnvironmentOptions options = new CoreWebView2EnvironmentOptions(null, null, null, false, null)
                {
                    AdditionalBrowserArguments = browserArguments
                };
                string appDataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "draravio_win_app_cache");
                CoreWebView2Environment environment = await CoreWebView2Environment.CreateAsync(null, appDataDir, options);
                webview.DefaultBackgroundColor = System.Drawing.Color.Transparent;
                // The state is tested again after the awaited environment creation, so a second
                // call that ran during the await does not initialise the same control twice.
                if (webview.CoreWebView2 == null && webview.Source == null)
                {
                    await webview.EnsureCoreWebView2Async(environment);
                    string virtualDir = Path.Combine(appDataDir, "virtualDir");
                    if (!Directory.Exists(virtualDir))
                    {
                        Directory.CreateDirectory(virtualDir);
                    }
                    // Download and request handlers are attached before any Source is set, so the
                    // first page load already goes through them.
                    hideDefaultDownload(webview);
                    addCustomDownloadFunction(webview);
                    fitlerUrl(webview, delegate (bool success, string msg)
                    {
                        callback?.Invoke(success, msg);
                    });
                    // Files under virtualDir are reachable at the host name "virtual", while
                    // widget resources in virtualDir\net_widget\resource are served by fitlerUrl
                    // instead.
                    webview.CoreWebView2.SetVirtualHostNameToFolderMapping("virtual", virtualDir, CoreWebView2HostResourceAccessKind.Allow);
                    if (App.is_127_0_0_1)
                    {
                        string assetsDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "assets");
                        webview.CoreWebView2.SetVirtualHostNameToFolderMapping("127.0.0.1", assetsDir, CoreWebView2HostResourceAccessKind.Allow);
                    }
                    // Success is reported once setup is done, before navigation; later load or
                    // integrity failures arrive as separate false callbacks.
                    callback?.Invoke(true, "");
                    // After EnsureCoreWebView2Async the core is normally present, so this loop
                    // only runs if it is still null.
                    while (webview.CoreWebView2 == null)
                    {
                        LogUtil.i("开始等待");
                        await Task.Delay(100);
                    }
                    // The script runs in every new document, giving page code a plain myApi
                    // variable that refers to the host object registered next.
                    await webview.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync("var myApi= window.chrome.webview.hostObjects.myApi;");
                    webview.CoreWebView2.AddHostObjectToScript("myApi", ob);
                    // Each iframe is restricted to allowed sources and is given myApi only when
                    // its frame name is a registered network widget.
                    webview.CoreWebView2.FrameCreated += delegate (object sender, CoreWebView2FrameCreatedEventArgs args)
                    {
                        string name = args.Frame.Name;
                        LogUtil.i("iframe加载" + name);
                        // Navigation is cancelled, and a toast shown, unless the target is
                        // about:srcdoc, about:blank, or a URL registered in
                        // App.iframeIpWidgetEntityMap.
                        args.Frame.NavigationStarting += delegate (object p, CoreWebView2NavigationStartingEventArgs e)
                        {
                            string src = e.Uri;
                            LogUtil.i("当前iframe加载的地址" + src);
                            App.iframeIpWidgetEntityMap.TryGetValue(src, out var widgetEntity);
                            if (!src.Equals("about:srcdoc") && !src.Equals("about:blank") && widgetEntity == null)
                            {
                                e.Cancel = true;
                                new ToastContentBuilder().AddText(LocalizationUtility.GetString("Prompt")).AddText(LocalizationUtility.GetString("ContentLoadFailed")).Show();
                            }
                        };
                        LogUtil.i("创建iframe-->" + name);
                        // Names of two characters or fewer are never looked up as widgets.
                        if (name != null && name.Length > 2)
                        {
                            App.netWidgetEntityMap.TryGetValue(name, out var netWidget);
                            if (netWidget != null)
                            {
                                LogUtil.i(name + "注册接口");
                                string[] allowedOrigins = new string[1] { "*" };
                                // The "*" origin list exposes myApi to whatever origin the widget
                                // frame has loaded.
                                args.Frame.AddHostObjectToScript("myApi", ob, allowedOrigins);
                            }
                            else
                            {
                                LogUtil.i(name + "未找到组件，无法注册");
                            }
                        }
                        else
                        {
                            LogUtil.i("无名称 未找到组件，无法注册");
                        }
                    };
                    // Accelerator keys, dev tools and default script dialogs are turned off only
                    // outside debug mode; the settings after this block apply in every mode.
                    CoreWebView2Settings settings = webview.CoreWebView2.Settings;
                    if (!App.isDebug)
                    {
                        settings.AreBrowserAcceleratorKeysEnabled = false;
                        settings.AreDevToolsEnabled = false;
                        settings.AreDefaultScriptDialogsEnabled = false;
                    }
                    settings.IsZoomControlEnabled = false;
                    settings.IsPasswordAutosaveEnabled = false;
                    settings.AreDefaultContextMenusEnabled = false;
                    settings.IsStatusBarEnabled = false;
                    // Marking every new-window request as handled without supplying a window keeps
                    // pages from opening popups.
                    webview.CoreWebView2.NewWindowRequested += delegate (object sender, CoreWebView2NewWindowRequestedEventArgs args)
                    {
                        args.Handled = true;
                    };
                    webview.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
                    // CustomErrorHandler subscribes to NavigationCompleted before CheckHtmlFile
                    // does, so its load result is raised first for each navigation.
                    CustomErrorHandler(webview, callback);
                    // The fifth argument is true when either localhost mode is on.
                    CheckHtmlFile(webview, App.isCheckJsFile, App.isCheckRepetitionFile, App.isLocalWeb, App.isLocalHostWeb || App.isLocalHostWebDebug, App.is_127_0_0_1, delegate (bool success, string msg)
                    {
                        callback?.Invoke(success, msg);
                    });
                    // Uses the same http-or-file rule as reloadUrl, but a missing local file
                    // reports 0x0002.
                    if (url.StartsWith("http"))
                    {
                        webview.Source = new Uri(url);
                    }
                    else
                    {
                        string[] urlParts = url.Split('#');
                        if (System.IO.File.Exists(urlParts[0]))
                        {
                            webview.Source = new Uri("file:///" + url);
                        }
                        else
                            callback?.Invoke(false, Error_Msg.Replace("{code}", "0x0002"));
                    }
                    // Subscribed after Source is set, so it only logs the navigations that follow.
                    webview.NavigationStarting += delegate (object sender, CoreWebView2NavigationStartingEventArgs e)
                    {
                        LogUtil.i("当前加载的地址" + e.Uri);
                    };
                }
            }
            else
            {
                LogUtil.i("CoreWebView2 或 Source 未初始化");
            }
        }

        /// <summary>
        /// After each completed navigation, this re-verifies the assets folder (no duplicates,
        /// every hash matching fileHashes). Then, for locally served content, it runs the decrypted
        /// contents of assets\verify.data in the page. It reports 0x0003, 0x0004 or 0x0005 through
        /// the callback and stops at the first failure.
        /// </summary>
        public static void CheckHtmlFile(this WebView2 webview, bool isCheckJsFile, bool isCheckRepetitionFile, bool isLocalWeb, bool isLocalHostWeb, bool is_127_0_0_1, Action<bool, string> callback)
        {
            webview.NavigationCompleted += async delegate
            {
                // The checks are skipped whenever either localhost mode is on, reading App
                // directly rather than the isLocalHostWeb parameter.
                if (isCheckJsFile && !App.isLocalHostWeb && !App.isLocalHostWebDebug)
                {
                    long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                    // This throttles the scan. With the last check at 1000 ms, a completion at
                    // 1050 ms skips it, while one at 1150 ms scans and stores 1150. Skipped runs
                    // still continue to script injection below.
                    if (now - lastResourceCheckTime > 100)
                    {
                        lastResourceCheckTime = now;
                        string assetsDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "assets");
                        LogUtil.i("大于100毫秒不检查 检查目录" + assetsDir);
                        // Duplicate files only count as a failure when isCheckRepetitionFile is
                        // set, although the duplicate search runs either way.
                        if (FileDuplicateChecker.FindDuplicateFile(assetsDir) != null && isCheckRepetitionFile)
                        {
                            callback?.Invoke(false, Error_Msg.Replace("{code}", "0x0003"));
                            return;
                        }
                        bool isIntact = FileIntegrityChecker.VerifyFileIntegrity(assetsDir, fileHashes);
                        LogUtil.i("检查目录 耗时" + (DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - now));
                        if (!isIntact)
                        {
                            LogUtil.i("有资源文件 md5 校验失败");
                            callback?.Invoke(false, Error_Resource_Msg.Replace("{code}", "0x0004"));
                            return;
                        }
                    }
                    else
                    {
                        LogUtil.i("小于100毫秒不检查");
                    }
                    if ((!isLocalWeb || isLocalHostWeb) && !is_127_0_0_1)
                    {
                        return;
                    }
                    // The decrypted script is cached in GlobalUtil.jsCode, so verify.data is read
                    // and decrypted only for the first navigation and reused afterwards.
                    if (GlobalUtil.jsCode == null)
                    {
                        string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "assets\\verify.data");
                        if (System.IO.File.Exists(path))
                        {
                            string data = System.IO.File.ReadAllText(path);
                            LogUtil.i("调用注入");
                            GlobalUtil.jsCode = AesEncryptionHelper.Decrypt(data);
                            await webview.CoreWebView2.ExecuteScriptAsync(GlobalUtil.jsCode);
                        }
                        else
                        {
                            callback?.Invoke(false, Error_Msg.Replace("{code}", "0x0005"));
                        }
                    }
                    else
                    {
                        await webview.CoreWebView2.ExecuteScriptAsync(GlobalUtil.jsCode);
                    }
                }
            };
        }

        /// <summary>
        /// Turns each completed navigation into one callback: true with a success message, or false
        /// with a message chosen from the WebView2 error status.
        /// </summary>
        public static void CustomErrorHandler(this WebView2 webView, Action<bool, string> callback)
        {
            if (webView != null && webView.CoreWebView2 != null)
            {
                // Nothing is subscribed when the view or its core is null, so this must be called
                // after initialisation, as initDefaultConfig does.
                webView.NavigationCompleted += delegate (object sender, CoreWebView2NavigationCompletedEventArgs e)
                {
                    if (!e.IsSuccess)
                    {
                        CoreWebView2WebErrorStatus status = e.WebErrorStatus;
                        if (status == CoreWebView2WebErrorStatus.Timeout)
                        {
                            callback?.Invoke(false, LocalizationUtility.GetString("ConnectionTimeout"));
                        }
                        else if (status == CoreWebView2WebErrorStatus.CertificateCommonNameIsIncorrect
                            || status == CoreWebView2WebErrorStatus.CertificateExpired
                            || status == CoreWebView2WebErrorStatus.CertificateRevoked
                            || status == CoreWebView2WebErrorStatus.CertificateIsInvalid)
                        {
                            callback?.Invoke(false, LocalizationUtility.GetString("CertificateError"));
                        }
                        else if (status == CoreWebView2WebErrorStatus.ConnectionAborted
                            || status == CoreWebView2WebErrorStatus.ConnectionReset)
                        {
                            callback?.Invoke(false, LocalizationUtility.GetString("NoResponseError"));
                        }
                        else if (NetworkInterface.GetIsNetworkAvailable())
                        {
                            // Statuses not listed above are reported as a general error while the
                            // machine reports a network connection, and as no network otherwise.
                            callback?.Invoke(false, LocalizationUtility.GetString("GeneralError"));
                        }
                        else
                        {
                            callback?.Invoke(false, LocalizationUtility.GetString("NoNetwork"));
                        }
                    }
                    else
                    {
                        // This success callback fires for each successful navigation, including
                        // iframe-free reloads, not just the first load.
                        callback?.Invoke(true, LocalizationUtility.GetString("ContentLoadSuccess"));
                    }
                };
            }
        }
    }
}

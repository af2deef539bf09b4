using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Newtonsoft.Json;
using WebView2Extension;
using windowsAppProcedure.util;
using windowsAppProcedureCore.entity;

namespace windowsAppProcedureCore.EX
{
    /// <summary>
    /// The host object each window hands its page as myApi. Objects cross as JSON strings.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class WebApiObject
    {
        private readonly MainWindow window;

        public WebApiObject(MainWindow window)
        {
            this.window = window;
        }

        public void openWidgetDialog(string json)
        {
            WidgetDialogEntity entity = JsonConvert.DeserializeObject<WidgetDialogEntity>(json);
            MainWindow dialog = App.getWidget(entity.id);
            if (dialog == null)
            {
                string route = entity.id == App.default_widget_key ? App.WidgetFragment : App.WidgetViewDialog;
                dialog = new MainWindow(false, false, App.ip + route);
                App.putWindow(entity.id, dialog);
            }
            if (entity.content_bounds == null)
            {
                entity.content_bounds = GlobalUtil.getDefaultDialogLocation(entity.id);
            }
            GlobalUtil.updateDialogStyle(dialog, entity, true);
        }

        public string getDialogEntity()
        {
            return JsonConvert.SerializeObject(window.dialogEntity);
        }

        public void closeWidgetDialog(string id)
        {
            App.getWidget(id)?.Close();
            App.removeWidget(id);
        }

        public void setAutoHide(bool enable)
        {
            App.enable_Auto_Hide = enable;
            if (enable)
            {
                App.mApp.AddMouseHookFunction();
            }
        }

        public void setGameProcesses(string json)
        {
            App.gameProcesses = JsonConvert.DeserializeObject<List<string>>(json);
            App.startGameCheck();
        }

        // The tasks run on the thread pool, so waiting here cannot deadlock the UI thread.
        public string getCpuUsage()
        {
            return Task.Run(() => GlobalUtil.GetCpuUsageAsync()).Result;
        }

        public string getMemoryUsage()
        {
            return Task.Run(() => GlobalUtil.GetMemoryUsageAsync()).Result;
        }

        public string getTemperature()
        {
            return Task.Run(() => GlobalUtil.GetComputerTemperatureAsync()).Result;
        }

        public int getIdleTime()
        {
            return GlobalUtil.GetIdleTime();
        }

        public void setWallpaper(string path)
        {
            GlobalUtil.SetWallpaper(path);
        }

        public void registerNetWidget(string name, string src, string json)
        {
            NetWidgetEntity entity = JsonConvert.DeserializeObject<NetWidgetEntity>(json);
            App.netWidgetEntityMap[name] = entity;
            App.iframeIpWidgetEntityMap[src] = entity;
        }

        public void registerNetWidgetResource(string url, string json)
        {
            App.netWidgetResourcesMap[url] = JsonConvert.DeserializeObject<NetWidgetResource>(json);
        }

        public void reloadUrl(string url)
        {
            window.webView.reloadUrl(url, window.showLoadResult);
        }

        public bool isNetworkAvailable()
        {
            return NetUtil.IsNetworkAvailable();
        }

        public string getAppName()
        {
            return GlobalUtil.getAppName();
        }
    }
}

/*
 * Reports whether any network interface is up, through NetworkInterface.GetIsNetworkAvailable; an
 * interface being up does not prove internet access.
 */
using System.Net.NetworkInformation;//包含了网络检测的类

namespace windowsAppProcedure.util
{
    class NetUtil
    {
        /// <summary>
        /// 判断网络连接是否可用
        /// </summary>
        /// <returns></returns>
        public static bool IsNetworkAvailable()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }       
    }
}

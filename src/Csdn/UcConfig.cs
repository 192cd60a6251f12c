/*
 * Exposes the user-center key read from the calling program's appSettings.
 */
using System.Configuration;

namespace Csdn
{
    /// <summary>
    /// 用户中心配置
    /// </summary>
    public static class UcConfig
    {
        /// <summary>
        /// 用户中心通信密钥，取自调用程序配置中的 UC_KEY
        /// </summary>
        public static string UcKey
        {
            get
            {
                // This is null when the UC_KEY entry is absent, and callers pass it straight to
                // encoding.
                return ConfigurationManager.AppSettings["UC_KEY"];
            }
        }
    }
}

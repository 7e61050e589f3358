using System.Configuration;

namespace Common.API
{
    /// <summary>
    /// Web.config 配置
    /// </summary>
    public static class WebSettingsConfig
    {
        /// <summary>
        /// 请求有效时间（秒），appSettings 的 UrlExpireTime
        /// </summary>
        public static string UrlExpireTime
        {
            get { return ConfigurationManager.AppSettings["UrlExpireTime"]; }
        }
    }
}

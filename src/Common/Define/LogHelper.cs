using System;
using log4net;

namespace Common.Define
{
    /// <summary>
    /// 日志帮助类（log4net）
    /// Loggers are named "ErrorLog.", "InfoLog." or "TimingLog." followed by the caller's type
    /// name, so Web.config can route each kind by the first part or take all under root.
    /// </summary>
    public static class LogHelper
    {
        /// <summary>
        /// 错误日志（ERROR）
        /// </summary>
        public static void ErrorLog(Type type, Exception ex)
        {
            ILog log = LogManager.GetLogger("ErrorLog." + type.FullName);
            log.Error(ex.Message, ex);
        }

        /// <summary>
        /// 信息日志（INFO）
        /// </summary>
        public static void LogInfo(Type type, string msg)
        {
            ILog log = LogManager.GetLogger("InfoLog." + type.FullName);
            log.Info(msg);
        }

        /// <summary>
        /// 接口耗时日志（INFO）
        /// </summary>
        public static void LogTiming(Type type, string msg)
        {
            ILog log = LogManager.GetLogger("TimingLog." + type.FullName);
            log.Info(msg);
        }
    }
}

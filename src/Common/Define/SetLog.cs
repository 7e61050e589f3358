/*
 * Writes one Sys_OperLog row per call. The operator id comes from the caller's log entry, the new
 * and old values are stored as JSON, and the row is saved through its own short-lived context.
 * Both SetOperLog overloads forward to WriteLog; the generic one lets typed entities and lists be
 * passed.
 */
using System;
using System.Collections.Generic;
using Model;
using Newtonsoft.Json;

namespace Common.Define
{
    /// <summary>
    /// 操作日志
    /// </summary>
    public static class SetLog
    {
        /// <summary>
        /// 写操作日志（Sys_OperLog）
        /// </summary>
        /// <param name="operLog">当前操作人日志实体（operatorId），为空时不写</param>
        /// <param name="pageUrl">页面</param>
        /// <param name="menuName">菜单名称</param>
        /// <param name="operType">操作类型（按钮id）</param>
        /// <param name="newValue">新值</param>
        /// <param name="oldValue">旧值</param>
        /// <param name="list">批量操作的数据，给出时代替新值</param>
        public static Sys_OperLog SetOperLog<T>(Sys_OperLog operLog, string pageUrl, string menuName, int operType, T newValue = null, T oldValue = null, List<T> list = null) where T : class
        {
            return WriteLog(operLog, pageUrl, menuName, operType, newValue, oldValue, list);
        }

        /// <summary>
        /// 写操作日志（Sys_OperLog），无实体类型时使用
        /// </summary>
        public static Sys_OperLog SetOperLog(Sys_OperLog operLog, string pageUrl, string menuName, int operType, object newValue = null, object oldValue = null, object list = null)
        {
            return WriteLog(operLog, pageUrl, menuName, operType, newValue, oldValue, list);
        }

        private static Sys_OperLog WriteLog(Sys_OperLog operLog, string pageUrl, string menuName, int operType, object newValue, object oldValue, object list)
        {
            // With no operator entry nothing is written and null is returned.
            if (operLog == null)
            {
                return operLog;
            }
            try
            {
                // A fresh entity is saved instead of the caller's, so the caller's operLog stays
                // unchanged and can be reused for later writes.
                Sys_OperLog log = new Sys_OperLog();
                log.operatorId = operLog.operatorId;
                log.pageUrl = pageUrl;
                log.menuName = menuName;
                log.operType = operType;
                log.newValue = list != null ? ToJson(list) : ToJson(newValue);
                log.oldValue = ToJson(oldValue);
                // Stored as local server time in text form, with a 24-hour clock.
                log.insDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                using (velroVikEntities db = new velroVikEntities())
                {
                    db.Sys_OperLog.Add(log);
                    db.SaveChanges();
                }
                return log;
            }
            catch (Exception ex)
            {
                // A failed log write must not fail the operation it records.
                LogHelper.ErrorLog(typeof(SetLog), ex);
                // On failure the caller gets its own operLog back, not the unsaved row.
                return operLog;
            }
        }

        private static string ToJson(object value)
        {
            if (value == null)
            {
                return null;
            }
            // Reference loops, such as entities whose navigation properties point at each other,
            // are skipped instead of making serialization throw.
            return JsonConvert.SerializeObject(value, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore });
        }
    }
}

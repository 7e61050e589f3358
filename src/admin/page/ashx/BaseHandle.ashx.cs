/*
 * Base class for the admin Ajax handlers. ProcessRequest loads the logged-in administrator's id,
 * name and role from the session id, prepares an operation-log entry for that operator, then hands
 * control to the overridable AjaxProcess. Subclasses call CheckRole from AjaxProcess to load the
 * role's permission for a menu URL. Without the Search right, only act=getList requests are
 * stopped here; other requests check their own button codes against permission.buttonIds.
 */
using Common.API;
using Common.Define;
using static Common.Define.Configure;
using Model;
using Model.Models.SessionModel;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Web;
using System.Web.SessionState;

namespace velroVik.admin.page.ashx
{
    /// <summary>
    /// BaseHandle 基类
    /// </summary>
    public class BaseHandle : IHttpHandler, IRequiresSessionState
    {
        /// <summary>
        /// One context per handler instance. Because IsReusable returns false, each request gets a
        /// new instance.
        /// </summary>
        protected velroVikEntities db = new velroVikEntities();


        protected SessionModel sessionModel = null;
        /// <summary>
        /// 用户配置权限
        /// </summary>
        public Sys_Permission permission = null;
        /// <summary>
        /// 日志实体
        /// </summary>
        protected Sys_OperLog operLog = null;

        protected bool checkRights = true;

        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";

            // Without a session id, sessionModel and operLog stay null, but AjaxProcess still
            // runs.
            if (context.Session["id"] != null)
            {
                int id = Convert.ToInt32(context.Session["id"]);
                string strSql = " select a.id ,a.adminName,a.roleId from Sys_Admin a";
                strSql = strSql + " inner join Sys_Role r on a.roleId=r.id";
                strSql = strSql + " where a.id = " + id;

                // The inner join means an admin whose role row is missing yields no row, which
                // leaves sessionModel null.
                sessionModel = db.Database.SqlQuery<SessionModel>(strSql).FirstOrDefault();

                operLog = new Sys_OperLog();
                operLog.operatorId = id;

            }
            else
            {
                LogHelper.LogInfo(GetType(), "BaseHandle Session 为空！");
            }
            AjaxProcess(context);
        }

        public void CheckRole(string menuUrl, bool flag = true)
        {
            if (flag)
            {
                var menu = db.Sys_Menu.Where(m => m.menuUrl == menuUrl).FirstOrDefault();
                string menuSn = menu == null ? "" : menu.menuSn;
                // A null sessionModel, or no matching permission row, leaves permission null, and
                // that is handled the same way as a missing Search right.
                permission = sessionModel == null ? null : db.Sys_Permission.Where(p => p.roleId == sessionModel.roleId && p.menuSn == menuSn).FirstOrDefault();
                if (permission != null)
                {
                    if (!permission.buttonIds.Split(',').Contains(((int)OperatorType.Search).ToString()))
                    {
                        RefuseList();
                        return;
                    }
                }
                else
                {
                    RefuseList();
                    return;
                }
            }
            else
            {
                // With checking off, a permission is built whose buttonIds lists every
                // OperatorType value. For values 1, 2 and 3 the loop builds '1,2,3,' and the
                // trailing comma is then cut off.
                permission = new Sys_Permission();
                var every = "";
                foreach (int current in Enum.GetValues(typeof(OperatorType)))
                {
                    every += current + ",";
                }
                every = every == "" ? "" : every.Substring(0, every.Length - 1);
                permission.buttonIds = every;
            }
        }
        /// <summary>
        /// 没有查询权限：列表请求（getList）只回复没有操作权限并结束，不返回数据；其余请求各自验证按钮权限
        /// </summary>
        private void RefuseList()
        {
            HttpContext context = HttpContext.Current;
            if (context.Request.Params["act"] == "getList")
            {
                context.Response.Write(JsonConvert.SerializeObject(new ResultData { statusCode = (int)StatusCodeEnum.NotAuthority, info = StatusCodeEnum.NotAuthority.GetEnumText() }));
                // Ending the response stops the subclass from writing list data after the refusal.
                context.Response.End();
            }
        }
        /// <summary>
        /// 前台Ajax请求都会跳转到这个方法
        /// </summary>
        /// <param name="context"></param>
        public virtual void AjaxProcess(HttpContext context)
        { }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}

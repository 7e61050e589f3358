/*
 * Base for admin Web Forms pages. OnInit sends visitors with no id in session to the login page,
 * then loads the admin's name and role into sessionModel and starts an operation-log entry under
 * that id. Pages then call CheckRole with their menu URL to fill permission, whose buttonIds list
 * the buttons the role may use. ListTypeForEnum and ddlBind help fill drop-down lists.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web.UI.WebControls;
using Common.API;
using Common.Define;
using Model;
using Model.Models.SessionModel;

namespace Common
{
    /// <summary>
    /// 后台页面基类：未登录时转到登录页
    /// </summary>
    public class BasePage : System.Web.UI.Page
    {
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

        /// <summary>
        /// 权限验证开关
        /// </summary>
        protected bool checkRights = true;

        /// <summary>
        /// 添加、编辑按钮权限验证开关
        /// </summary>
        protected bool _flag_Add_Edit_Btn = true;

        protected override void OnInit(EventArgs e)
        {
            if (Session["id"] == null || Session["id"].ToString() == "")
            {
                // Redirect with true ends the response by aborting the thread, so base.OnInit does
                // not run for such requests.
                Response.Redirect("~/admin/login.aspx", true);
                return;
            }
            int id = Convert.ToInt32(Session["id"]);
            string strSql = " select a.id ,a.adminName,a.roleId from Sys_Admin a";
            strSql = strSql + " inner join Sys_Role r on a.roleId=r.id";
            strSql = strSql + " where a.id = @id";
            // Because of the inner join to Sys_Role, an admin whose role row is missing gets a
            // null sessionModel, which CheckRole then turns into a null permission.
            sessionModel = db.Database.SqlQuery<SessionModel>(strSql, new SqlParameter("@id", id)).FirstOrDefault();

            operLog = new Sys_OperLog();
            operLog.operatorId = id;

            base.OnInit(e);
        }

        /// <summary>
        /// 权限验证（同 BaseHandle.CheckRole）：flag 为 false 时拥有全部按钮
        /// </summary>
        public void CheckRole(string menuUrl, bool flag = true)
        {
            if (flag)
            {
                // A URL with no menu gives an empty menuSn, which then matches only permission
                // rows whose menuSn is empty.
                var menu = db.Sys_Menu.Where(m => m.menuUrl == menuUrl).FirstOrDefault();
                string menuSn = menu == null ? "" : menu.menuSn;
                permission = sessionModel == null ? null : db.Sys_Permission.Where(p => p.roleId == sessionModel.roleId && p.menuSn == menuSn).FirstOrDefault();
            }
            else
            {
                permission = new Sys_Permission();
                var every = "";
                // Every OperatorType value is listed; for the current members this gives
                // "10,20,30,40,50".
                foreach (int current in Enum.GetValues(typeof(OperatorType)))
                {
                    every += current + ",";
                }
                // Drops the trailing comma; an enum with no members would leave the list empty.
                every = every == "" ? "" : every.Substring(0, every.Length - 1);
                permission.buttonIds = every;
            }
        }

        /// <summary>
        /// 下拉框数据项
        /// </summary>
        public class EnumItem
        {
            public string text { get; set; }
            public int value { get; set; }
        }

        /// <summary>
        /// 枚举转为下拉框数据（text: 描述, value: 值）
        /// </summary>
        public static List<EnumItem> ListTypeForEnum<T>() where T : struct
        {
            List<EnumItem> list = new List<EnumItem>();
            foreach (Enum item in Enum.GetValues(typeof(T)))
            {
                // Convert.ToInt32 takes the member's numeric value, so T's values must fit in an
                // int.
                list.Add(new EnumItem { text = item.GetEnumText(), value = Convert.ToInt32(item) });
            }
            return list;
        }

        /// <summary>
        /// 绑定下拉框（DataSource 已设置），首项"--请选择--"的值为 firstItemValue
        /// </summary>
        public static void ddlBind(DropDownList ddl, string textField, string valueField, string firstItemValue)
        {
            ddl.DataTextField = textField;
            ddl.DataValueField = valueField;
            ddl.DataBind();
            // The prompt item is inserted after DataBind, which clears the items, so each rebind
            // must add it again.
            ddl.Items.Insert(0, new ListItem("--请选择--", firstItemValue));
        }
    }
}

/*
 * Shows a browser alert on the Web Forms page handling the current request; anywhere else it does
 * nothing.
 */
using System;
using System.Web;
using System.Web.UI;

namespace Common.Define
{
    /// <summary>
    /// 页面帮助类
    /// </summary>
    public static class PageHelper
    {
        /// <summary>
        /// 页面弹出提示（标题换行后是内容）
        /// </summary>
        public static void Alert(string title, string text)
        {
            Page page = HttpContext.Current == null ? null : HttpContext.Current.Handler as Page;
            if (page == null)
            {
                return;
            }
            // Escaping quotes and the newline keeps the text inside the single-quoted literal.
            string script = "alert('" + HttpUtility.JavaScriptStringEncode(title + "\n" + text) + "');";
            page.ClientScript.RegisterStartupScript(typeof(PageHelper), Guid.NewGuid().ToString(), script, true);
        }
    }
}

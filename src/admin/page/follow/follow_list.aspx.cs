/*
 * Guards an admin list page: each request passes the role check for its own file path, and only
 * the first, non-postback load calls Bind.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.Entity;
using Common;
using Common.Define;
using Common.API;
using Model;
using System.Data.SqlClient;


namespace velroVik.admin.page.follow
{
    public class follow_list : BasePage
    {
        protected HtmlHead Head1;
        protected HtmlForm form1;

        /// <summary>
        /// 页面初始化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // The isCheck field below is the flag sent with the path.
            CheckRole(HttpContext.Current.Request.FilePath, isCheck);
            if (!IsPostBack)
            {
                Bind();
            }
        }

        private void Bind()
        {
            try
            {

            }
            catch (Exception ex)
            {
                // A failure in Bind is logged and shown to the user as an alert.
                LogHelper.ErrorLog(this.GetType(), ex);
                PageHelper.Alert("错误！", "页面初始化失败，请重试！");
            }
        }
        /// <summary>
        /// Public and true by default.
        /// </summary>
        public bool isCheck = true;
    }
}

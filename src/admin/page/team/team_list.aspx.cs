/*
 * Code-behind for the team list page. Each request checks the role for this page's file path with
 * isCheck. Bind runs only on the first, non-postback request, and any exception it raises is
 * logged and shown as an alert to the user.
 */
using Common;
using Common.Define;
using System;
using System.Web.UI.WebControls;

namespace velroVik.admin.page.team
{
    public partial class team_list : BasePage
    {
        public bool isCheck = true;
        protected void Page_Load(object sender, EventArgs e)
        {
            CheckRole(System.Web.HttpContext.Current.Request.FilePath, isCheck);
            if (!IsPostBack)
            {
                Bind();
            }
        }

        /// <summary>
        /// 初始化页面
        /// </summary>
        private void Bind()
        {
            try
            {
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(this.GetType(), ex);
                PageHelper.Alert("错误！", "页面初始化失败，请重试！");
            }
        }
    }
}

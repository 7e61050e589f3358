/*
 * Code-behind for the user list page. Each request passes this page's file path and
 * _flag_Add_Edit_Btn to CheckRole. Bind runs only on the first, non-postback request, and any
 * exception it raises is logged and shown as an alert.
 */
using Common;
using Common.Define;
using System;
using System.Web.UI.WebControls;
using Model;

namespace velroVik.admin.page.users
{
    public partial class users_list : BasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            CheckRole(System.Web.HttpContext.Current.Request.FilePath, _flag_Add_Edit_Btn);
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

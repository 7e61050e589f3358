/*
 * Code-behind for the recharge plan list page. Each request passes this page's file path and
 * isCheck to CheckRole. Bind runs only on the first, non-postback request, and any exception it
 * raises is logged and shown as an alert.
 */
using Common;
using Common.Define;
using Model;
using System;
using System.Web.UI.WebControls;

namespace velroVik.admin.page.rechargePlan
{
    public partial class rechargePlan_list : BasePage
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

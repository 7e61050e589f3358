/*
 * Code-behind for the welcome page. Unlike the other admin pages, it makes no CheckRole call; Bind
 * runs only on the first request, and any exception is logged and shown as an alert.
 */
using Common;
using Common.Define;
using System;

namespace velroVik.admin.page
{
    public partial class welcome : BasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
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

using System;
using System.Web;
using System.Web.UI.HtmlControls;
using Common;
using Common.Define;


namespace velroVik.admin.page.adType
{
    public class adType_list : BasePage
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
            // The page path is the permission key, the same path adType.ashx checks.
            CheckRole(HttpContext.Current.Request.FilePath, isCheck);
            if (!IsPostBack)
            {
                Bind();
            }
        }

        /// <summary>
        /// Initial data load for the list; the rows come from adType.ashx.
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
        /// <summary>
        /// Passed to CheckRole to decide whether the role check is enforced for this page.
        /// </summary>
        public bool isCheck = true;
    }
}

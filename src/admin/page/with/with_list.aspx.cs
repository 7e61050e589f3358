/*
 * Code-behind for the list page in the with namespace; the @ prefix is needed because with is a C#
 * contextual keyword. Each request passes this page's path and isCheck to CheckRole. On the first
 * request, Bind fills ddlState from the WithState enum.
 */
using Common;
using Common.Define;
using System;
using System.Web.UI.WebControls;

namespace velroVik.admin.page.@with
{
    public partial class with_list : BasePage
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

        private void Bind()
        {
            try
            {
                ddlState.DataSource = ListTypeForEnum<Configure.WithState>();
                // The ChooseItem.empty value, converted to a string, is the last argument handed
                // to ddlBind; errors are logged and shown as an alert.
                ddlBind(ddlState, "text", "value", ((int)Configure.ChooseItem.empty).ToString());
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(this.GetType(), ex);
                PageHelper.Alert("错误！", "页面初始化失败，请重试！");
            }
        }
    }
}

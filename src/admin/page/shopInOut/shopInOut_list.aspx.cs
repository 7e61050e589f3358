/*
 * Code-behind for the shop transaction list page. Each request passes this page's path and isCheck
 * to CheckRole. On the first, non-postback request, Bind fills the transaction type dropdown from
 * the ShopTranType enum; any exception is logged and shown as an alert.
 */
using Common;
using Common.Define;
using System;
using System.Web.UI.WebControls;

namespace velroVik.admin.page.shopInOut
{
    public partial class shopInOut_list : BasePage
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
                ddlTranType.DataSource = ListTypeForEnum<Configure.ShopTranType>();
                // The ChooseItem.empty value, converted to a string, is the last argument handed
                // to ddlBind.
                ddlBind(ddlTranType, "text", "value", ((int)Configure.ChooseItem.empty).ToString());
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(this.GetType(), ex);
                PageHelper.Alert("错误！", "页面初始化失败，请重试！");
            }
        }
    }
}

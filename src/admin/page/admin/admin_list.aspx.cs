using System;
using System.Linq;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Common;
using Common.Define;


namespace velroVik.admin.page.admin
{
    public class admin_list : BasePage
    {
        protected HtmlHead Head1;
        protected HtmlForm form1;
        protected DropDownList ddlRoleId;

        /// <summary>
        /// 页面初始化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // The page path is the permission key, the same path admin.ashx checks.
            CheckRole(HttpContext.Current.Request.FilePath, isCheck);
            if (!IsPostBack)
            {
                Bind();
            }
        }

        /// <summary>
        /// Fills the role filter; the rows come from admin.ashx.
        /// </summary>
        private void Bind()
        {
            try
            {
                ddlRoleId.DataSource = db.Sys_Role.ToList();
                ddlBind(ddlRoleId, "roleName", "id", ((int)Configure.ChooseItem.ALL).ToString());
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

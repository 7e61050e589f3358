/*
 * Code-behind for the role list page; each request only passes this page's path and
 * _flag_Add_Edit_Btn to CheckRole.
 */
using Common;
using Common.Define;
using System;

namespace velroVik.admin.page.role
{
    public partial class role_list : BasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            CheckRole(System.Web.HttpContext.Current.Request.FilePath, _flag_Add_Edit_Btn);
        }
    }
}

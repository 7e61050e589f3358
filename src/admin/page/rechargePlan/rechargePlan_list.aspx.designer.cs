namespace velroVik.admin.page.rechargePlan
{
    public partial class rechargePlan_list
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.DropDownList ddlIsView;
    }
}

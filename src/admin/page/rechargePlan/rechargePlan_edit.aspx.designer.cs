namespace velroVik.admin.page.rechargePlan
{
    public partial class rechargePlan_edit
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        protected global::System.Web.UI.HtmlControls.HtmlForm typeForm;
        protected global::System.Web.UI.WebControls.TextBox txtRpName;
        protected global::System.Web.UI.WebControls.TextBox txtAmount;
        protected global::System.Web.UI.WebControls.TextBox txtSeconds;
        protected global::System.Web.UI.WebControls.TextBox txtNum;
        protected global::System.Web.UI.WebControls.TextBox txtSort;
        protected global::System.Web.UI.WebControls.DropDownList ddlIsView;
        protected global::System.Web.UI.WebControls.Button btnSubmit;
    }
}

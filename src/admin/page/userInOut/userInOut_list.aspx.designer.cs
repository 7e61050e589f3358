namespace velroVik.admin.page.userInOut
{
    public partial class userInOut_list
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.DropDownList ddlTranType;
    }
}

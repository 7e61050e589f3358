/*
 * Checks the admin's name and password in one query against Sys_Admin. A name that is empty after
 * trimming skips the database, the password is compared untrimmed, and a wrong name or a wrong
 * password shows the same message.
 */
using Model;
using System;
using System.Linq;

namespace velroVik.admin
{
    /// <summary>
    /// 后台登录：管理员名和密码对上 Sys_Admin 的一行时，把它的 id 放进 Session["id"]
    /// </summary>
    public partial class login : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// 登录
        /// </summary>
        protected void btnLogin_Click(object sender, EventArgs e)
        {
            string adminName = txtAdminName.Text.Trim();
            // 密码按 admin.ashx 保存的原样比较
            string password = txtPassword.Text;
            Sys_Admin admin = null;
            if (adminName != "")
            {
                using (velroVikEntities db = new velroVikEntities())
                {
                    admin = db.Sys_Admin.Where(a => a.adminName == adminName && a.password == password).FirstOrDefault();
                }
            }
            if (admin == null)
            {
                lblMsg.Text = "管理员名或密码错误";
                return;
            }
            Session["id"] = admin.id;
            // Passing false skips Response.End, so no ThreadAbortException is thrown; the handler
            // has nothing left to run after this.
            Response.Redirect("page/welcome.aspx", false);
        }
    }
}

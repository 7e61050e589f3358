/*
 * Sys_Admin table row; login.aspx matches adminName and password against it exactly as stored.
 */
namespace Model
{
    /// <summary>
    /// 管理员
    /// </summary>
    public class Sys_Admin
    {
        public int id { get; set; }
        public string adminName { get; set; }
        public string password { get; set; }
        public int roleId { get; set; }
    }
}

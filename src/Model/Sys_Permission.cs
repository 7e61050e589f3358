/*
 * Sys_Permission table row: a roleId plus the same menu columns as Sys_Menu, with buttonIds held
 * in one string.
 */
namespace Model
{
    /// <summary>
    /// 角色菜单权限
    /// </summary>
    public class Sys_Permission
    {
        public int id { get; set; }
        public int roleId { get; set; }
        public string menuSn { get; set; }
        public string menuName { get; set; }
        public string menuUrl { get; set; }
        public string parentSn { get; set; }
        public int sort { get; set; }
        public string buttonIds { get; set; }
    }
}

/*
 * Sys_Menu table row in velroVikEntities; Sys_Permission carries the same menuSn, menuName,
 * menuUrl, parentSn and sort columns.
 */
namespace Model
{
    /// <summary>
    /// 菜单
    /// </summary>
    public class Sys_Menu
    {
        public int id { get; set; }
        public string menuSn { get; set; }
        public string menuName { get; set; }
        public string menuUrl { get; set; }
        public string parentSn { get; set; }
        public int sort { get; set; }
    }
}

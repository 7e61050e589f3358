/*
 * Sys_RechargePlan table row in velroVikEntities; amount is a decimal, isView is an int rather
 * than a bool, and the insert time is a string.
 */
namespace Model
{
    /// <summary>
    /// 充值方案
    /// </summary>
    public class Sys_RechargePlan
    {
        public int id { get; set; }
        public string rpName { get; set; }
        public decimal amount { get; set; }
        public int seconds { get; set; }
        public int num { get; set; }
        public int sort { get; set; }
        public int isView { get; set; }
        public string insDateTime { get; set; }
    }
}

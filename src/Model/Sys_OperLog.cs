/*
 * Sys_OperLog table row in velroVikEntities. operatorId and operType are nullable, and the old
 * value, the new value and the insert time are stored as strings.
 */
namespace Model
{
    /// <summary>
    /// 操作日志
    /// </summary>
    public class Sys_OperLog
    {
        public int id { get; set; }
        public int? operatorId { get; set; }
        public string pageUrl { get; set; }
        public string menuName { get; set; }
        public int? operType { get; set; }
        public string newValue { get; set; }
        public string oldValue { get; set; }
        public string insDateTime { get; set; }
    }
}

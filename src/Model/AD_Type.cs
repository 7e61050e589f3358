/*
 * Ad type row; isView and isDelete are stored as plain integers.
 */
namespace Model
{
    /// <summary>
    /// 广告类型
    /// </summary>
    public class AD_Type
    {
        public int id { get; set; }
        public string typeName { get; set; }
        public int isView { get; set; }
        public int isDelete { get; set; }
    }
}

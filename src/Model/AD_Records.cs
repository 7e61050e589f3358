/*
 * Row linking a user, a shop and an ad; insDateTime is stored as text, not as a date.
 */
namespace Model
{
    /// <summary>
    /// 广告记录（收藏、关注、足迹）
    /// </summary>
    public class AD_Records
    {
        public int id { get; set; }
        public int userId { get; set; }
        public int shopId { get; set; }
        public int adId { get; set; }
        public int typeId { get; set; }
        public int isDelete { get; set; }
        public string insDateTime { get; set; }
    }
}

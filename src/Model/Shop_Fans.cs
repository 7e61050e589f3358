/*
 * Shop_Fans table row in velroVikEntities; the insert time is held as a string.
 */
namespace Model
{
    /// <summary>
    /// 门店粉丝
    /// </summary>
    public class Shop_Fans
    {
        public int id { get; set; }
        public int userId { get; set; }
        public int shopId { get; set; }
        public string insDateTime { get; set; }
    }
}

/*
 * Shop_Shop table row in velroVikEntities; footPrint's list joins it on AD_Records.shopId to
 * return shopName. The counters are plain ints, balance is a decimal and the insert time is text.
 */
namespace Model
{
    /// <summary>
    /// 门店
    /// </summary>
    public class Shop_Shop
    {
        public int id { get; set; }
        public int userId { get; set; }
        public string shopNO { get; set; }
        public string shopName { get; set; }
        public string shopLogo { get; set; }
        public string shopDetail { get; set; }
        public int viewCount { get; set; }
        public int fansCount { get; set; }
        public int collocationCount { get; set; }
        public int seeCount { get; set; }
        public decimal balance { get; set; }
        public int? state { get; set; }
        public string insDateTime { get; set; }
    }
}

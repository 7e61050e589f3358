/*
 * Row of the Shop_AD table in velroVikEntities. footPrint's list joins it on AD_Records.adId and
 * filters adTitle with a LIKE search.
 */
namespace Model
{
    /// <summary>
    /// 门店广告
    /// </summary>
    public class Shop_AD
    {
        public int id { get; set; }
        public int userId { get; set; }
        public int shopId { get; set; }
        public int adTypeId { get; set; }
        public string adTitle { get; set; }
        public string pics { get; set; }
        public string video { get; set; }
        public string detail2 { get; set; }
        public int? state { get; set; }
        public string insDateTime { get; set; }
    }
}

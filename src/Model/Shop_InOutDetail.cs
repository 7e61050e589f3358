/*
 * Shop_InOutDetail table row in velroVikEntities; tranType is nullable and the insert time is kept
 * as a string.
 */
namespace Model
{
    /// <summary>
    /// 门店交易明细
    /// </summary>
    public class Shop_InOutDetail
    {
        public int id { get; set; }
        public int shopId { get; set; }
        public decimal amount { get; set; }
        public int? tranType { get; set; }
        public string insDateTime { get; set; }
    }
}

/*
 * User_InOutDetail table row in velroVikEntities; it has the same shape as Shop_InOutDetail but is
 * keyed by userId instead of shopId.
 */
namespace Model
{
    /// <summary>
    /// 用户交易明细
    /// </summary>
    public class User_InOutDetail
    {
        public int id { get; set; }
        public int userId { get; set; }
        public decimal amount { get; set; }
        public int? tranType { get; set; }
        public string insDateTime { get; set; }
    }
}

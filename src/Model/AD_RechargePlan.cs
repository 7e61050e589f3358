/*
 * Holds only an id and an rpId, both as plain integers.
 */
namespace Model
{
    /// <summary>
    /// 广告使用的充值方案
    /// </summary>
    public class AD_RechargePlan
    {
        public int id { get; set; }
        public int rpId { get; set; }
    }
}

namespace velroVik.Models.QueryModel
{
    /// <summary>
    /// Has no members, so binding to it accepts any body and keeps nothing.
    /// </summary>
    public class ShopQuery
    {
    }
    /// <summary>
    /// userId is a public field while the shop details are properties, so a binder that reads only
    /// properties will leave userId at zero.
    /// </summary>
    public class CreateShopQuery
    {
        /// <summary>
        /// 用户Id
        /// </summary>
        public int userId;

        /// <summary>
        /// 商店的名字
        /// </summary>
        public string shopName { get; set; }

        /// <summary>
        /// 商家图片
        /// </summary>
        public string shopLogo { get; set; }

        /// <summary>
        /// 商家详情
        /// </summary>
        public string shopDetail { get; set; }
    }
    /// <summary>
    /// userId and shopId are fields, not properties; if they go unbound both stay zero, and nothing
    /// here checks for that before an edit.
    /// </summary>
    public class EditShopQuery
    {
        /// <summary>
        /// 用户Id
        /// </summary>
        public int userId;

        /// <summary>
        /// 商店Id
        /// </summary>
        public int shopId;

        /// <summary>
        /// 商店的名字
        /// </summary>
        public string shopName { get; set; }

        /// <summary>
        /// 商家图片
        /// </summary>
        public string shopLogo { get; set; }

        /// <summary>
        /// 商家详情
        /// </summary>
        public string shopDetail { get; set; }
    }
}

using System.ComponentModel;

namespace Common.API
{
    /// <summary>
    /// 接口业务返回码
    /// </summary>
    public enum OtherResultCode
    {
        /// <summary>
        /// 用户不存在（未登录）
        /// </summary>
        [Description("用户不存在，请先登录")]
        loginAlready = 101,

        /// <summary>
        /// 店铺不存在
        /// </summary>
        [Description("店铺不存在")]
        shopNotExist = 999
    }
}

using System.ComponentModel;

namespace Common.API
{
    /// <summary>
    /// 店铺状态
    /// </summary>
    public enum ShopState
    {
        [Description("有效")]
        Valid = 10
    }

    /// <summary>
    /// 用户状态
    /// </summary>
    public enum UserState
    {
        [Description("正常")]
        Normal = 10
    }
}

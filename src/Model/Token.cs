using System;

namespace Model
{
    /// <summary>
    /// 签名令牌（按 staffId 存于缓存）
    /// </summary>
    public class Token
    {
        public Guid SignToken { get; set; }
    }
}

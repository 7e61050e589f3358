namespace Common.Define
{
    // Button ids kept in Sys_Permission.buttonIds (comma separated). All these enums use one id
    // space: 10 查询, 20 添加, 30 删除, 40 修改, 50 批量删除, 60 审核通过, 70 审核拒绝, 80 反向充值.

    /// <summary>
    /// 操作按钮
    /// </summary>
    public enum OperatorType
    {
        /// <summary>查询</summary>
        Search = 10,
        /// <summary>添加</summary>
        Save = 20,
        /// <summary>删除</summary>
        Delete = 30,
        /// <summary>修改</summary>
        Edit = 40,
        /// <summary>批量删除</summary>
        DeleteAll = 50
    }

    /// <summary>
    /// 日志类型
    /// </summary>
    public enum LogTypeEnum
    {
        /// <summary>查询</summary>
        Select = 10,
        /// <summary>修改</summary>
        Modify = 40
    }

    /// <summary>
    /// 操作类型
    /// </summary>
    public enum OperType
    {
        /// <summary>查询</summary>
        get = 10
    }

    /// <summary>
    /// 操作日志类型
    /// </summary>
    public enum StatusLogEnum
    {
        /// <summary>列表</summary>
        List = 10,
        /// <summary>删除</summary>
        Del = 30,
        /// <summary>修改</summary>
        Edit = 40,
        /// <summary>批量删除</summary>
        DelRang = 50
    }

    /// <summary>
    /// 列表按钮
    /// </summary>
    public enum ButtonEnum
    {
        /// <summary>修改</summary>
        LI_Edit = 40,
        /// <summary>反向充值</summary>
        LI_FX = 80
    }

    /// <summary>
    /// 编辑页按钮
    /// </summary>
    public enum buttonEnum
    {
        /// <summary>添加</summary>
        Add = 20,
        /// <summary>修改</summary>
        Update = 40
    }
}

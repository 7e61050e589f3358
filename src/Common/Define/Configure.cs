using System.ComponentModel;

namespace Common.Define
{
    /// <summary>
    /// 系统配置枚举
    /// </summary>
    public class Configure
    {
        /// <summary>
        /// 按钮（与 ButtonEnums.cs 同一编号：10 查询, 30 删除, 40 修改, 50 批量删除, 60 审核）
        /// </summary>
        public enum ButtonId
        {
            广告类型列表 = 10,
            广告列表 = 10,
            分类删除 = 30,
            分类编辑 = 40,
            批量删除 = 50,
            查看审核广告 = 60
        }

        /// <summary>
        /// 广告审核状态
        /// </summary>
        public enum ADState
        {
            待审核 = 10,
            已审核 = 20,
            不通过 = 30
        }

        /// <summary>
        /// 操作按钮
        /// </summary>
        public enum operEnum
        {
            /// <summary>查询</summary>
            getList = 10,
            /// <summary>修改</summary>
            put = 40,
            /// <summary>审核通过</summary>
            updateStatus = 60,
            /// <summary>审核拒绝</summary>
            setZero = 70
        }

        /// <summary>
        /// 提现状态（users.ashx: 10 提现中, 20 已提现）
        /// </summary>
        public enum WithState
        {
            [Description("提现中")]
            Applying = 10,
            [Description("已通过")]
            Passed = 20,
            [Description("已拒绝")]
            Deny = 30
        }

        /// <summary>
        /// 用户交易类型（同 UserTranType）
        /// </summary>
        public enum tranEnum
        {
            /// <summary>提现退回</summary>
            WithRefund = 40
        }

        /// <summary>
        /// 下拉框首项，0 表示不筛选
        /// </summary>
        public enum ChooseItem
        {
            ALL = 0,
            empty = 0
        }

        /// <summary>
        /// 用户交易类型（users.ashx: 10 看图, 20 分享, 30 推荐）
        /// </summary>
        public enum UserTranType
        {
            [Description("看图")]
            See = 10,
            [Description("分享")]
            Share = 20,
            [Description("推荐")]
            Recommend = 30,
            [Description("提现退回")]
            WithRefund = 40
        }

        /// <summary>
        /// 店铺交易类型
        /// </summary>
        public enum ShopTranType
        {
            [Description("充值")]
            ReCharge = 10,
            [Description("后台充值")]
            AdminReCharge = 20,
            [Description("广告支出")]
            STuiKuan = 30,
            [Description("广告退回")]
            SReCharge = 40,
            [Description("反向充值")]
            FReCharge = 50
        }

        /// <summary>
        /// 删除标记（follow/collection 的 SQL 用 isDelete = 2 表示未删除）
        /// </summary>
        public enum ComDel
        {
            Exist = 2
        }
    }
}

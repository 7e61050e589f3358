/*
 * Status codes for responses, with Description texts read by GetEnumText; codes 200 to 500 follow
 * HTTP status numbers, while codes from 1000 up name business failures such as permission, update
 * and validation errors.
 */
using System.ComponentModel;

namespace Common.API
{
    /// <summary>
    /// 接口及后台返回状态码
    /// Members that share a value share the same text, because GetEnumText looks the member up by
    /// its value.
    /// </summary>
    public enum StatusCodeEnum
    {
        /// <summary>
        /// Success, OK and _200 are one value, so parsing "OK" or casting 200 gives the same value,
        /// and ToString may return any of the three names.
        /// </summary>
        [Description("成功")]
        Success = 200,
        [Description("成功")]
        OK = 200,
        [Description("成功")]
        _200 = 200,

        [Description("请求参数错误")]
        _400 = 400,

        [Description("没有权限")]
        Unauthorized = 401,

        [Description("无权访问")]
        _403 = 403,
        [Description("无权访问")]
        Forbidden = 403,

        [Description("请求方式不支持")]
        _405 = 405,

        [Description("签名错误")]
        _406 = 406,

        [Description("请求已过期")]
        _407 = 407,

        [Description("服务器内部错误")]
        _500 = 500,
        [Description("服务器内部错误")]
        ServerError = 500,
        [Description("服务器内部错误")]
        InternalServerError = 500,

        [Description("操作失败")]
        Error = 1000,

        [Description("警告")]
        Warning = 1001,

        [Description("系统错误")]
        SysError = 1002,

        [Description("数据已被使用，不能删除")]
        AdIsUsed = 1003,

        [Description("没有操作权限")]
        NotAuthority = 1004,

        /// <summary>
        /// NoPermission (1005) shares its text with Unauthorized (401) but not its number.
        /// </summary>
        [Description("没有权限")]
        NoPermission = 1005,

        [Description("不是超级管理员，没有权限")]
        IsNotSuperAdmin = 1006,

        [Description("权限受限")]
        PermissionLimit = 1007,

        /// <summary>
        /// UpdateError and Update_Error are distinct codes with the same text, so a caller that
        /// shows only the text cannot tell them apart.
        /// </summary>
        [Description("更新失败")]
        UpdateError = 1008,

        [Description("更新失败")]
        Update_Error = 1009,

        [Description("请求成功，处理失败")]
        SuccessAndDoError = 1010,

        [Description("验证码错误")]
        YZMError = 1011,

        [Description("接口错误")]
        ApiError = 1012,

        [Description("程序异常")]
        Exception = 1013,

        [Description("无效的数据")]
        User_InvalidImportData = 1014
    }
}

/*
 * Gives an enum value its display text: the Description attribute on the matching member, or else
 * the member name.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace Common.API
{
    /// <summary>
    /// 枚举扩展
    /// </summary>
    public static class EnumExtension
    {
        /// <summary>
        /// 获取枚举的描述文字（Description），没有描述时返回枚举名称
        /// </summary>
        public static string GetEnumText(this Enum value)
        {
            string name = value.ToString();
            FieldInfo field = value.GetType().GetField(name);
            // An undefined number or a combination of flags formats as text that names no field,
            // so that text is returned unchanged.
            if (field == null)
            {
                return name;
            }
            DescriptionAttribute attr = (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return attr == null ? name : attr.Description;
        }
    }
}

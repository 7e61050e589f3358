/*
 * Copies values between an entity and page controls by matching each public property to a control
 * whose ID is a known prefix plus the property name. Both directions first gather every control
 * with an ID in the tree into one case-insensitive map, then try the prefixes in order for each
 * property. CloneV2 separately copies same-named, same-typed properties into a new instance of
 * another type, compiling the copier once per type pair.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Common.Define
{
    /// <summary>
    /// 实体与页面控件绑定
    /// A property "name" pairs with the control whose ID is one of the prefixes below followed by
    /// the name, in any case: e.g. adTitle - txtAdTitle, pics - hfdpics, description - txaDescription.
    /// </summary>
    public static class BindHelper
    {
        /// <summary>
        /// Order matters because FindControl returns the first prefix that matches: with both
        /// txtName and ddlName present, txtName wins. Since "hf" comes before "hfd", a property
        /// named "dpics" would match hfdpics.
        /// </summary>
        private static readonly string[] prefixes = { "txt", "ddl", "hf", "hfd", "txa" };

        /// <summary>
        /// 实体的值绑定到控件
        /// </summary>
        public static void EntityBindingToControls(object entity, ControlCollection controls)
        {
            if (entity == null)
            {
                return;
            }
            Dictionary<string, Control> all = GetControls(controls);
            foreach (PropertyInfo p in entity.GetType().GetProperties())
            {
                if (!p.CanRead || p.GetIndexParameters().Length > 0)
                {
                    continue;
                }
                Control c = FindControl(all, p.Name);
                if (c == null)
                {
                    continue;
                }
                object value = p.GetValue(entity, null);
                string text = value == null ? "" : value.ToString();
                // Controls of any other type, such as labels, receive nothing.
                if (c is ListControl)
                {
                    ListControl ddl = (ListControl)c;
                    // A value with no matching list item leaves the current selection as it was
                    // instead of clearing it.
                    ListItem item = ddl.Items.FindByValue(text);
                    if (item != null)
                    {
                        ddl.ClearSelection();
                        item.Selected = true;
                    }
                }
                else if (c is TextBox)
                {
                    ((TextBox)c).Text = text;
                }
                else if (c is HiddenField)
                {
                    ((HiddenField)c).Value = text;
                }
                else if (c is HtmlTextArea)
                {
                    ((HtmlTextArea)c).Value = text;
                }
                else if (c is HtmlInputControl)
                {
                    ((HtmlInputControl)c).Value = text;
                }
            }
        }

        /// <summary>
        /// 控件的值赋给实体（类型转换；空值时可空类型置空，不可空的数值保持原值）
        /// </summary>
        public static void EntityGetFromControls(object entity, ControlCollection controls)
        {
            if (entity == null)
            {
                return;
            }
            Dictionary<string, Control> all = GetControls(controls);
            foreach (PropertyInfo p in entity.GetType().GetProperties())
            {
                if (!p.CanWrite || p.GetIndexParameters().Length > 0)
                {
                    continue;
                }
                Control c = FindControl(all, p.Name);
                if (c == null)
                {
                    continue;
                }
                string text;
                if (c is ListControl)
                {
                    // SelectedValue is empty when nothing is selected, which the blank-text rule
                    // below handles.
                    text = ((ListControl)c).SelectedValue;
                }
                else if (c is TextBox)
                {
                    text = ((TextBox)c).Text;
                }
                else if (c is HiddenField)
                {
                    text = ((HiddenField)c).Value;
                }
                else if (c is HtmlTextArea)
                {
                    text = ((HtmlTextArea)c).Value;
                }
                else if (c is HtmlInputControl)
                {
                    text = ((HtmlInputControl)c).Value;
                }
                else
                {
                    continue;
                }

                Type type = p.PropertyType;
                // Strings take the raw, untrimmed text, so an empty box sets an empty string, not
                // null.
                if (type == typeof(string))
                {
                    p.SetValue(entity, text, null);
                    continue;
                }
                Type baseType = Nullable.GetUnderlyingType(type) ?? type;
                // Blank text clears a nullable property and leaves a non-nullable one alone: an
                // empty box sets an int? to null but keeps an int's old number.
                if (string.IsNullOrWhiteSpace(text))
                {
                    if (baseType != type)
                    {
                        p.SetValue(entity, null, null);
                    }
                    continue;
                }
                // Convert.ChangeType parses with the current culture, so "12" becomes 12 for an
                // int, but "abc" throws a FormatException and stops the copy with earlier
                // properties already set.
                p.SetValue(entity, Convert.ChangeType(text.Trim(), baseType), null);
            }
        }

        /// <summary>
        /// 所有带 ID 的控件（含子控件），ID 不分大小写
        /// </summary>
        private static Dictionary<string, Control> GetControls(ControlCollection controls)
        {
            Dictionary<string, Control> all = new Dictionary<string, Control>(StringComparer.OrdinalIgnoreCase);
            AddControls(controls, all);
            return all;
        }

        private static void AddControls(ControlCollection controls, Dictionary<string, Control> all)
        {
            foreach (Control c in controls)
            {
                // The first control met in a depth-first walk keeps its ID, so a later or deeper
                // control with the same ID, as in a repeated user control, is ignored.
                if (!string.IsNullOrEmpty(c.ID) && !all.ContainsKey(c.ID))
                {
                    all.Add(c.ID, c);
                }
                if (c.HasControls())
                {
                    AddControls(c.Controls, all);
                }
            }
        }

        private static Control FindControl(Dictionary<string, Control> all, string name)
        {
            foreach (string prefix in prefixes)
            {
                Control c;
                if (all.TryGetValue(prefix + name, out c))
                {
                    return c;
                }
            }
            return null;
        }

        /// <summary>
        /// 按属性名复制（浅拷贝）
        /// </summary>
        public static class CloneV2<TIn, TOut> where TOut : new()
        {
            /// <summary>
            /// Built when CloneV2 is first used for a type pair; each closed generic type has its
            /// own compiled copier.
            /// </summary>
            private static readonly Func<TIn, TOut> cache = GetFunc();

            private static Func<TIn, TOut> GetFunc()
            {
                ParameterExpression parameter = Expression.Parameter(typeof(TIn), "p");
                List<MemberBinding> bindings = new List<MemberBinding>();
                foreach (PropertyInfo outProp in typeof(TOut).GetProperties())
                {
                    if (!outProp.CanWrite || outProp.GetIndexParameters().Length > 0)
                    {
                        continue;
                    }
                    PropertyInfo inProp = typeof(TIn).GetProperty(outProp.Name);
                    // A property is copied only when TIn has a readable one with the same name and
                    // exactly the same type, so int into int? is skipped and the target keeps its
                    // default.
                    if (inProp == null || !inProp.CanRead || inProp.GetIndexParameters().Length > 0 || inProp.PropertyType != outProp.PropertyType)
                    {
                        continue;
                    }
                    bindings.Add(Expression.Bind(outProp, Expression.Property(parameter, inProp)));
                }
                MemberInitExpression init = Expression.MemberInit(Expression.New(typeof(TOut)), bindings.ToArray());
                return Expression.Lambda<Func<TIn, TOut>>(init, parameter).Compile();
            }

            /// <summary>
            /// 复制
            /// </summary>
            public static TOut Trans(TIn tIn)
            {
                // A null source gives null, or the default for a value-type TOut, rather than an
                // empty object.
                if (tIn == null)
                {
                    return default(TOut);
                }
                return cache(tIn);
            }
        }
    }
}

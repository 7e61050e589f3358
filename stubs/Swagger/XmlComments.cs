// Stand-in part shared by the Swashbuckle and Swagger.Net stand-ins (this assembly replaces the
// Swashbuckle.Core and Swagger.Net packages, which NuGet does not serve here): reads the compiler's
// XML documentation file (bin/velroVik.XML) and finds a member's <summary>, <param> and <returns>
// by the compiler's member names, e.g.
// "M:velroVik.Controllers.ShopController.CreateShop(velroVik.Models.QueryModel.CreateShopQuery)".
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Swagger.StandIn
{
    internal class XmlComments
    {
        private readonly XDocument doc;

        private XmlComments(XDocument doc)
        {
            this.doc = doc;
        }

        /// <summary>Loads the file; throws FileNotFoundException when it is missing.</summary>
        public static XmlComments Load(string path)
        {
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("XML documentation file not found", path);
            }
            return new XmlComments(XDocument.Load(path));
        }

        /// <summary>Loads the file, or null when it is missing (the docs then go without comments).</summary>
        public static XmlComments TryLoad(string path)
        {
            return string.IsNullOrEmpty(path) || !File.Exists(path) ? null : Load(path);
        }

        public string Summary(string memberName)
        {
            return Text(Member(memberName)?.Element("summary"));
        }

        public string Returns(string memberName)
        {
            return Text(Member(memberName)?.Element("returns"));
        }

        public string Param(string memberName, string paramName)
        {
            return Text(Member(memberName)?.Elements("param").FirstOrDefault(p => (string)p.Attribute("name") == paramName));
        }

        private XElement Member(string memberName)
        {
            if (memberName == null)
            {
                return null;
            }
            return doc.Root?.Element("members")?.Elements("member").FirstOrDefault(m => (string)m.Attribute("name") == memberName);
        }

        // The element's text with <see cref="T:X"/> as X and whitespace runs made one space; null when empty.
        private static string Text(XElement e)
        {
            if (e == null)
            {
                return null;
            }
            string text = string.Concat(e.Nodes().Select(n =>
                n is XElement x ? (x.Value != "" ? x.Value : Regex.Replace((string)x.Attribute("cref") ?? (string)x.Attribute("name") ?? "", "^[A-Z]:", "")) : n.ToString()));
            text = System.Net.WebUtility.HtmlDecode(Regex.Replace(text, @"\s+", " ").Trim());
            return text == "" ? null : text;
        }

        /// <summary>"T:Namespace.Type" (nested types joined with '.').</summary>
        public static string TypeMember(Type t)
        {
            return "T:" + TypeName(t);
        }

        /// <summary>"P:Namespace.Type.Property", or "F:Namespace.Type.Field" for a field.</summary>
        public static string PropertyMember(MemberInfo p)
        {
            return (p is FieldInfo ? "F:" : "P:") + TypeName(p.DeclaringType) + "." + p.Name;
        }

        /// <summary>"M:Namespace.Type.Method(ParamType,...)", without parentheses when there is no parameter.</summary>
        public static string MethodMember(MethodInfo m)
        {
            string name = "M:" + TypeName(m.DeclaringType) + "." + m.Name;
            if (m.IsGenericMethod)
            {
                name += "``" + m.GetGenericArguments().Length;
            }
            ParameterInfo[] ps = m.GetParameters();
            if (ps.Length > 0)
            {
                name += "(" + string.Join(",", ps.Select(p => ParamTypeName(p.ParameterType))) + ")";
            }
            return name;
        }

        private static string TypeName(Type t)
        {
            if (t.IsGenericType && !t.IsGenericTypeDefinition)
            {
                t = t.GetGenericTypeDefinition();
            }
            return (t.FullName ?? (t.Namespace + "." + t.Name)).Replace('+', '.');
        }

        private static string ParamTypeName(Type t)
        {
            if (t.IsByRef)
            {
                return ParamTypeName(t.GetElementType()) + "@";
            }
            if (t.IsArray)
            {
                return ParamTypeName(t.GetElementType()) + "[" + new string(',', t.GetArrayRank() - 1) + "]";
            }
            if (t.IsGenericParameter)
            {
                return (t.DeclaringMethod != null ? "``" : "`") + t.GenericParameterPosition;
            }
            if (t.IsGenericType)
            {
                Type def = t.GetGenericTypeDefinition();
                string defName = (def.FullName ?? def.Name).Replace('+', '.');
                int tick = defName.IndexOf('`');
                if (tick >= 0)
                {
                    defName = defName.Substring(0, tick);
                }
                return defName + "{" + string.Join(",", t.GetGenericArguments().Select(ParamTypeName)) + "}";
            }
            return (t.FullName ?? t.Name).Replace('+', '.');
        }
    }
}

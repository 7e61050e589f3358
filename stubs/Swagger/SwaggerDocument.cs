// Stand-in part of the Swashbuckle stand-in (this assembly replaces the Swashbuckle.Core package,
// which NuGet does not serve here): builds the Swagger 2.0 document from Web API's ApiExplorer and
// the XML comments, and the plain HTML page that lists its operations.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Description;
using Newtonsoft.Json.Linq;

namespace Swagger.StandIn
{
    internal static class SwaggerDocument
    {
        /// <summary>
        /// The Swagger 2.0 document: swagger, info, host, basePath, schemes, paths. One operation per
        /// ApiExplorer description (method and path); the first one wins when two share both.
        /// </summary>
        public static JObject Build(HttpConfiguration config, HttpRequestMessage request, string version, string title, XmlComments xml)
        {
            string basePath = request.GetRequestContext()?.VirtualPathRoot ?? "/";
            var paths = new JObject();
            foreach (ApiDescription api in config.Services.GetApiExplorer().ApiDescriptions)
            {
                string relative = api.RelativePath ?? "";
                int q = relative.IndexOf('?');
                string path = "/" + (q >= 0 ? relative.Substring(0, q) : relative);
                string method = api.HttpMethod.Method.ToLowerInvariant();

                var pathItem = paths[path] as JObject;
                if (pathItem == null)
                {
                    pathItem = new JObject();
                    paths[path] = pathItem;
                }
                // When two descriptions share a method and path, this stub keeps the first and
                // drops the rest, unlike Swashbuckle, which throws a NotSupportedException for
                // such conflicting actions unless ResolveConflictingActions is configured.
                if (pathItem[method] != null)
                {
                    continue;
                }
                pathItem[method] = Operation(api, xml);
            }

            return new JObject
            {
                ["swagger"] = "2.0",
                ["info"] = new JObject { ["version"] = version, ["title"] = title },
                ["host"] = request.RequestUri.Authority,
                ["basePath"] = basePath,
                ["schemes"] = new JArray(request.RequestUri.Scheme),
                ["paths"] = paths
            };
        }

        private static JObject Operation(ApiDescription api, XmlComments xml)
        {
            HttpActionDescriptor action = api.ActionDescriptor;
            MethodInfo method = (action as ReflectedHttpActionDescriptor)?.MethodInfo;
            string member = method != null ? XmlComments.MethodMember(method) : null;

            var op = new JObject();
            op["tags"] = new JArray(action.ControllerDescriptor.ControllerName);
            string summary = xml?.Summary(member);
            if (summary != null)
            {
                op["summary"] = summary;
            }
            op["operationId"] = action.ControllerDescriptor.ControllerName + "_" + action.ActionName;
            // These media types are fixed whatever formatters the configuration holds, unlike
            // Swashbuckle, which takes consumes and produces from the formatters that can read and
            // write each action's types.
            op["consumes"] = new JArray("application/json", "text/json", "application/x-www-form-urlencoded");
            op["produces"] = new JArray("application/json", "text/json");

            string template = api.Route?.RouteTemplate ?? "";
            var parameters = new JArray();
            foreach (ApiParameterDescription p in api.ParameterDescriptions)
            {
                var param = new JObject();
                param["name"] = p.Name;
                Type type = p.ParameterDescriptor?.ParameterType;
                bool inPath = template.Contains("{" + p.Name + "}") || template.Contains("{*" + p.Name + "}");
                param["in"] = p.Source == ApiParameterSource.FromBody ? "body" : inPath ? "path" : "query";
                string description = xml?.Param(member, p.ParameterDescriptor?.ParameterName ?? p.Name) ?? p.Documentation;
                if (description != null)
                {
                    param["description"] = description;
                }
                param["required"] = inPath || (p.ParameterDescriptor != null && !p.ParameterDescriptor.IsOptional);
                JObject schema = Schema(type, xml, new HashSet<Type>());
                if (p.Source == ApiParameterSource.FromBody)
                {
                    param["schema"] = schema;
                }
                else
                {
                    // Non-body parameters carry the schema's fields themselves.
                    foreach (var f in schema)
                    {
                        param[f.Key] = f.Value;
                    }
                }
                parameters.Add(param);
            }
            op["parameters"] = parameters;

            Type responseType = api.ResponseDescription?.ResponseType ?? api.ResponseDescription?.DeclaredType;
            var ok = new JObject();
            ok["description"] = xml?.Returns(member) ?? "OK";
            if (responseType != null && responseType != typeof(void) && !typeof(IHttpActionResult).IsAssignableFrom(responseType)
                && !typeof(HttpResponseMessage).IsAssignableFrom(responseType))
            {
                ok["schema"] = Schema(responseType, xml, new HashSet<Type>());
            }
            // Every operation gets only a 200 response, even a void action, for which Swashbuckle
            // writes 204 No Content instead.
            op["responses"] = new JObject { ["200"] = ok };
            return op;
        }

        // A JSON schema of the type as Json.NET writes it: public properties and fields of objects,
        // items of sequences; a type already being described is given as a bare object.
        private static JObject Schema(Type t, XmlComments xml, HashSet<Type> seen)
        {
            if (t == null || t == typeof(object))
            {
                return new JObject { ["type"] = "object" };
            }
            t = Nullable.GetUnderlyingType(t) ?? t;
            if (t == typeof(string) || t == typeof(char))
            {
                return new JObject { ["type"] = "string" };
            }
            if (t == typeof(bool))
            {
                return new JObject { ["type"] = "boolean" };
            }
            if (t == typeof(int) || t == typeof(short) || t == typeof(byte) || t == typeof(sbyte) || t == typeof(ushort))
            {
                return new JObject { ["type"] = "integer", ["format"] = "int32" };
            }
            if (t == typeof(long) || t == typeof(uint) || t == typeof(ulong))
            {
                return new JObject { ["type"] = "integer", ["format"] = "int64" };
            }
            if (t == typeof(float))
            {
                return new JObject { ["type"] = "number", ["format"] = "float" };
            }
            if (t == typeof(double) || t == typeof(decimal))
            {
                return new JObject { ["type"] = "number", ["format"] = "double" };
            }
            if (t == typeof(DateTime) || t == typeof(DateTimeOffset))
            {
                return new JObject { ["type"] = "string", ["format"] = "date-time" };
            }
            if (t == typeof(Guid))
            {
                return new JObject { ["type"] = "string", ["format"] = "uuid" };
            }
            if (t.IsEnum)
            {
                // Json.NET writes enums as their numbers by default.
                return new JObject
                {
                    ["type"] = "integer",
                    ["format"] = "int32",
                    ["enum"] = new JArray(Enum.GetValues(t).Cast<object>().Select(v => Convert.ToInt64(v)))
                };
            }
            Type itemType = t.IsArray ? t.GetElementType()
                : typeof(IEnumerable).IsAssignableFrom(t)
                    ? t.GetInterfaces().Concat(new[] { t })
                        .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                        .Select(i => i.GetGenericArguments()[0]).FirstOrDefault() ?? typeof(object)
                    : null;
            if (itemType != null)
            {
                return new JObject { ["type"] = "array", ["items"] = Schema(itemType, xml, seen) };
            }
            if (!seen.Add(t))
            {
                return new JObject { ["type"] = "object" };
            }

            // Complex types are written inline, property by property, at each place they are used,
            // and the document gets no definitions section, unlike Swashbuckle, which puts each
            // such type once under definitions and points to it with $ref.
            var properties = new JObject();
            IEnumerable<MemberInfo> members = t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetIndexParameters().Length == 0 && p.GetGetMethod() != null)
                .Cast<MemberInfo>()
                .Concat(t.GetFields(BindingFlags.Public | BindingFlags.Instance));
            foreach (MemberInfo m in members)
            {
                Type memberType = m is PropertyInfo pi ? pi.PropertyType : ((FieldInfo)m).FieldType;
                JObject schema = Schema(memberType, xml, seen);
                string description = xml?.Summary(XmlComments.PropertyMember(m));
                if (description != null)
                {
                    schema["description"] = description;
                }
                properties[m.Name] = schema;
            }
            seen.Remove(t);
            var result = new JObject { ["type"] = "object", ["properties"] = properties };
            string typeSummary = xml?.Summary(XmlComments.TypeMember(t));
            if (typeSummary != null)
            {
                result["description"] = typeSummary;
            }
            return result;
        }

        /// <summary>A plain HTML page listing the document's operations: method, path, summary.</summary>
        public static string Html(JObject doc, string docsUrl)
        {
            var html = new StringBuilder();
            string title = Encode((string)doc["info"]["title"] + " " + (string)doc["info"]["version"]);
            html.Append("<!DOCTYPE html>\n<html>\n<head>\n<meta charset=\"utf-8\" />\n<title>").Append(title).Append("</title>\n</head>\n<body>\n");
            html.Append("<h1>").Append(title).Append("</h1>\n");
            html.Append("<p><a href=\"").Append(Encode(docsUrl)).Append("\">").Append(Encode(docsUrl)).Append("</a></p>\n");
            html.Append("<table border=\"1\">\n<tr><th>Method</th><th>Path</th><th>Summary</th></tr>\n");
            string basePath = ((string)doc["basePath"] ?? "/").TrimEnd('/');
            foreach (JProperty path in ((JObject)doc["paths"]).Properties())
            {
                foreach (JProperty op in ((JObject)path.Value).Properties())
                {
                    html.Append("<tr><td>").Append(Encode(op.Name.ToUpperInvariant()))
                        .Append("</td><td>").Append(Encode(basePath + path.Name))
                        .Append("</td><td>").Append(Encode((string)op.Value["summary"] ?? ""))
                        .Append("</td></tr>\n");
                }
            }
            html.Append("</table>\n</body>\n</html>\n");
            return html.ToString();
        }

        // Escapes only the HTML-special characters, so other text (Chinese summaries) stays readable.
        private static string Encode(string text)
        {
            return (text ?? "").Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
        }
    }
}

// Stand-in for Swagger.Net (namespace Swagger.Net), which NuGet does not serve here. Only what
// velroVik's App_Start/SwaggerNet calls: XmlCommentDocumentationProvider, Web API's documentation
// provider over the XML docs file, and SwaggerActionFilter, which answers a controller's docs as
// JSON instead of running the action when the route ("api/docs/{controller}") carries showXml.
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Description;
using System.Web.Http.Filters;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Swagger.StandIn;

namespace Swagger.Net
{
    /// <summary>
    /// Documentation for actions, parameters, controllers and responses from the XML docs file
    /// (summary, param, returns); null when the file has none.
    /// </summary>
    public class XmlCommentDocumentationProvider : IDocumentationProvider
    {
        private readonly XmlComments xml;

        /// <summary>Throws FileNotFoundException when the file is missing.</summary>
        public XmlCommentDocumentationProvider(string documentPath)
        {
            xml = XmlComments.Load(documentPath);
        }

        public string GetDocumentation(HttpActionDescriptor actionDescriptor)
        {
            var method = (actionDescriptor as ReflectedHttpActionDescriptor)?.MethodInfo;
            return method == null ? null : xml.Summary(XmlComments.MethodMember(method));
        }

        public string GetDocumentation(HttpParameterDescriptor parameterDescriptor)
        {
            var method = (parameterDescriptor.ActionDescriptor as ReflectedHttpActionDescriptor)?.MethodInfo;
            return method == null ? null : xml.Param(XmlComments.MethodMember(method), parameterDescriptor.ParameterName);
        }

        public string GetDocumentation(HttpControllerDescriptor controllerDescriptor)
        {
            return xml.Summary(XmlComments.TypeMember(controllerDescriptor.ControllerType));
        }

        public string GetResponseDocumentation(HttpActionDescriptor actionDescriptor)
        {
            var method = (actionDescriptor as ReflectedHttpActionDescriptor)?.MethodInfo;
            return method == null ? null : xml.Returns(XmlComments.MethodMember(method));
        }
    }

    /// <summary>
    /// When the route data carries a true showXml, the action does not run: the answer is the
    /// controller's ApiExplorer descriptions (from the routes other than the docs route) with their
    /// documentation, as JSON. Otherwise it does nothing.
    /// </summary>
    public class SwaggerActionFilter : ActionFilterAttribute
    {
        private const string ShowXml = "showXml";

        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            object flag;
            if (!actionContext.ControllerContext.RouteData.Values.TryGetValue(ShowXml, out flag) || !IsTrue(flag))
            {
                return;
            }

            HttpControllerDescriptor controller = actionContext.ControllerContext.ControllerDescriptor;
            var apis = actionContext.ControllerContext.Configuration.Services.GetApiExplorer().ApiDescriptions
                .Where(d => d.ActionDescriptor.ControllerDescriptor.ControllerType == controller.ControllerType
                    && (d.Route.Defaults == null || !d.Route.Defaults.ContainsKey(ShowXml)));

            var docs = new JObject
            {
                ["controller"] = controller.ControllerName,
                ["documentation"] = Documentation(actionContext, controller),
                ["apis"] = new JArray(apis.Select(d => new JObject
                {
                    ["httpMethod"] = d.HttpMethod.Method,
                    ["relativePath"] = d.RelativePath,
                    ["action"] = d.ActionDescriptor.ActionName,
                    ["documentation"] = d.Documentation,
                    ["parameters"] = new JArray(d.ParameterDescriptions.Select(p => new JObject
                    {
                        ["name"] = p.Name,
                        ["source"] = p.Source.ToString(),
                        ["type"] = p.ParameterDescriptor?.ParameterType.FullName,
                        ["documentation"] = p.Documentation
                    })),
                    ["responseDocumentation"] = d.ResponseDescription?.Documentation
                }))
            };

            var response = actionContext.Request.CreateResponse(HttpStatusCode.OK);
            response.Content = new StringContent(docs.ToString(Formatting.Indented), Encoding.UTF8, "application/json");
            actionContext.Response = response;
        }

        private static string Documentation(HttpActionContext actionContext, HttpControllerDescriptor controller)
        {
            var provider = actionContext.ControllerContext.Configuration.Services.GetDocumentationProvider();
            return provider?.GetDocumentation(controller);
        }

        private static bool IsTrue(object value)
        {
            bool b;
            return value is bool ? (bool)value : bool.TryParse(Convert.ToString(value), out b) && b;
        }
    }
}

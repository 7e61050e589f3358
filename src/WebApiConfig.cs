/*
 * Configures Web API. It enables CORS, adds a timing filter to every action and maps the
 * controller/action/id route. It also lets a client pick JSON or XML output with a datatype query
 * parameter.
 */
using System.Web.Http;
using System.Net.Http.Formatting;
using velroVik.Filters;

namespace velroVik
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            // Web API 配置和服务
            // 允许mvc.net从不同url访问
            config.EnableCors();

            config.Filters.Add(new TimingActionFilter());

            // Web API 路由
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{action}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );

            var jsonFormatter = GlobalConfiguration.Configuration.Formatters.JsonFormatter;
            // With its supported media types cleared, the XML formatter is no longer chosen from
            // the Accept header. It is still reached through the query mapping added below, for
            // example ?datatype=xml.
            GlobalConfiguration.Configuration.Formatters.XmlFormatter.SupportedMediaTypes.Clear();

            // JSON   XML   Formatter
            jsonFormatter.MediaTypeMappings.Add(new QueryStringMapping("datatype", "json", "application/json"));
            GlobalConfiguration.Configuration.Formatters.XmlFormatter.MediaTypeMappings.Add(new QueryStringMapping("datatype", "xml", "application/xml"));
        }
    }
}

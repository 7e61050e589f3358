/*
 * Wires Swagger.Net into Web API. PreStart maps a documentation route. PostStart adds the Swagger
 * action filter and replaces the documentation provider with one that reads the compiled XML
 * documentation file. PostStart needs HttpContext.Current to be set, because it resolves that file
 * through Server.MapPath.
 */
using System;
using System.Web.Http;
using System.Web.Routing;
using Swagger.Net;

namespace velroVik.App_Start
{
    public static class SwaggerNet
    {
        public static void PreStart()
        {
            // Every controller matched by api/docs/{controller} receives showXml = true as a route
            // default.
            RouteTable.Routes.MapHttpRoute(
                name: "SwaggerApi",
                routeTemplate: "api/docs/{controller}",
                defaults: new { showXml = true });

        }
        public static void PostStart()
        {
            HttpConfiguration config = GlobalConfiguration.Configuration;
            config.Filters.Add(new SwaggerActionFilter());
            try
            {
                // Only FileNotFoundException is turned into the explanatory exception below. Any
                // other failure from the provider propagates unchanged.
                config.Services.Replace(typeof(System.Web.Http.Description.IDocumentationProvider),
                    new XmlCommentDocumentationProvider(System.Web.HttpContext.Current.Server.MapPath("~/bin/velroVik.XML")));
            }
            catch (System.IO.FileNotFoundException)
            {
                throw new Exception("Please enable \"XML documentation file\" in project properties with default (bin\\velroVik.XML) value or edit value in App_Start\\SwaggerNet.cs");
            }

        }
    }
}

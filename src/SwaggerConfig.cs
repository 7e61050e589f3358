/*
 * Turns on Swashbuckle's Swagger document and UI for the global Web API configuration. It
 * describes a single version "v1" titled velroVik and reads descriptions from an XML comments file
 * named after this assembly.
 */
using System;
using System.Web;
using System.Web.Http;
using System.Reflection;
using Swashbuckle.Application;
using Swagger.Net;

namespace velroVik
{
    public class SwaggerConfig
    {
        public static void Register()
        {
            var thisAssembly = typeof(SwaggerConfig).Assembly;

            GlobalConfiguration.Configuration
              .EnableSwagger(c =>
              {
                  c.SingleApiVersion("v1", "velroVik");
                  // The file name comes from the assembly's simple name, so renaming the assembly
                  // changes which XML file is expected under bin.
                  c.IncludeXmlComments(GetXmlCommentsPath(thisAssembly.GetName().Name));
              })
              .EnableSwaggerUi(c =>
              {
              });
        }

        protected static string GetXmlCommentsPath(string name)
        {
            // Builds the path with the system's separator, for example base "/site/" and name
            // "velroVik" give "/site/bin/velroVik.XML".
            return System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bin", name + ".XML");
        }
    }
}

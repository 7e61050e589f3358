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
                  // The XML file must be built into bin under the assembly name, or the API docs
                  // lose their comments.
                  c.IncludeXmlComments(GetXmlCommentsPath(thisAssembly.GetName().Name));
              })
              .EnableSwaggerUi(c =>
              {
              });
        }

        protected static string GetXmlCommentsPath(string name)
        {
            // Builds a Windows-style path, for example base "C:\site\" and name "velroVik" give
            // "C:\site\\bin\velroVik.XML".
            return string.Format(@"{0}\bin\{1}.XML", AppDomain.CurrentDomain.BaseDirectory, name);
        }
    }
}

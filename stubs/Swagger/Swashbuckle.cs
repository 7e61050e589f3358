// Stand-in for Swashbuckle.Core (namespace Swashbuckle.Application), which NuGet does not serve
// here. Only the members velroVik's SwaggerConfig calls: EnableSwagger (SingleApiVersion,
// IncludeXmlComments) registers GET swagger/docs/{apiVersion}, answering the Swagger 2.0 JSON built
// from Web API's ApiExplorer and the XML comments; EnableSwaggerUi registers GET swagger and
// swagger/ui/index, a plain HTML page listing those operations.
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using Newtonsoft.Json;
using Swagger.StandIn;

namespace Swashbuckle.Application
{
    public static class HttpConfigurationExtensions
    {
        /// <summary>Registers the docs route "swagger/docs/{apiVersion}" after running configure.</summary>
        public static SwaggerEnabledConfiguration EnableSwagger(this HttpConfiguration httpConfig, Action<SwaggerDocsConfig> configure = null)
        {
            var docsConfig = new SwaggerDocsConfig();
            configure?.Invoke(docsConfig);
            httpConfig.Routes.MapHttpRoute(
                name: "swagger_docs",
                routeTemplate: "swagger/docs/{apiVersion}",
                defaults: null,
                constraints: null,
                handler: new SwaggerDocsHandler(httpConfig, docsConfig));
            return new SwaggerEnabledConfiguration(httpConfig, docsConfig);
        }
    }

    public class SwaggerDocsConfig
    {
        internal string Version = "v1";
        internal string Title = "API";
        internal string XmlCommentsPath;

        public void SingleApiVersion(string version, string title)
        {
            Version = version;
            Title = title;
        }

        /// <summary>
        /// The file is read at each docs request; when it is missing the docs go without comments.
        /// A Windows path ("C:\site\\bin\x.XML") is read with '\' as a separator, as Windows would.
        /// </summary>
        public void IncludeXmlComments(string filePath)
        {
            XmlCommentsPath = Path.DirectorySeparatorChar == '\\' ? filePath : filePath.Replace('\\', Path.DirectorySeparatorChar);
        }
    }

    public class SwaggerEnabledConfiguration
    {
        private readonly HttpConfiguration httpConfig;
        private readonly SwaggerDocsConfig docsConfig;

        internal SwaggerEnabledConfiguration(HttpConfiguration httpConfig, SwaggerDocsConfig docsConfig)
        {
            this.httpConfig = httpConfig;
            this.docsConfig = docsConfig;
        }

        /// <summary>Registers the page at "swagger" and "swagger/ui/index".</summary>
        public void EnableSwaggerUi(Action<SwaggerUiConfig> configure = null)
        {
            // The UI configuration is built, handed to configure and then dropped, so nothing set
            // on it has any effect here, unlike Swashbuckle, which applies those settings to the
            // page.
            configure?.Invoke(new SwaggerUiConfig());
            var handler = new SwaggerUiHandler(httpConfig, docsConfig);
            // The bare swagger route answers the list page itself, unlike Swashbuckle, which
            // redirects it to swagger/ui/index.
            httpConfig.Routes.MapHttpRoute(
                name: "swagger_root",
                routeTemplate: "swagger",
                defaults: null,
                constraints: null,
                handler: handler);
            httpConfig.Routes.MapHttpRoute(
                name: "swagger_ui",
                routeTemplate: "swagger/ui/{*assetPath}",
                defaults: null,
                constraints: null,
                handler: handler);
        }
    }

    /// <summary>Nothing of the UI is configured by velroVik.</summary>
    public class SwaggerUiConfig
    {
    }

    internal class SwaggerDocsHandler : HttpMessageHandler
    {
        private readonly HttpConfiguration httpConfig;
        private readonly SwaggerDocsConfig docsConfig;

        public SwaggerDocsHandler(HttpConfiguration httpConfig, SwaggerDocsConfig docsConfig)
        {
            this.httpConfig = httpConfig;
            this.docsConfig = docsConfig;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            object version;
            request.GetRouteData().Values.TryGetValue("apiVersion", out version);
            if (request.Method != HttpMethod.Get || !string.Equals(version as string, docsConfig.Version, StringComparison.OrdinalIgnoreCase))
            {
                return Task.FromResult(request.CreateResponse(request.Method != HttpMethod.Get ? HttpStatusCode.MethodNotAllowed : HttpStatusCode.NotFound));
            }
            var doc = SwaggerDocument.Build(httpConfig, request, docsConfig.Version, docsConfig.Title, XmlComments.TryLoad(docsConfig.XmlCommentsPath));
            var response = request.CreateResponse(HttpStatusCode.OK);
            response.Content = new StringContent(doc.ToString(Formatting.Indented), Encoding.UTF8, "application/json");
            return Task.FromResult(response);
        }
    }

    internal class SwaggerUiHandler : HttpMessageHandler
    {
        private readonly HttpConfiguration httpConfig;
        private readonly SwaggerDocsConfig docsConfig;

        public SwaggerUiHandler(HttpConfiguration httpConfig, SwaggerDocsConfig docsConfig)
        {
            this.httpConfig = httpConfig;
            this.docsConfig = docsConfig;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            object asset;
            request.GetRouteData().Values.TryGetValue("assetPath", out asset);
            string assetPath = asset as string;
            // Only the index page is served, and any other asset path gives 404, unlike
            // Swashbuckle, which serves the interactive swagger-ui page along with its embedded
            // scripts and styles.
            if (request.Method != HttpMethod.Get || !(string.IsNullOrEmpty(assetPath) || assetPath == "index"))
            {
                return Task.FromResult(request.CreateResponse(request.Method != HttpMethod.Get ? HttpStatusCode.MethodNotAllowed : HttpStatusCode.NotFound));
            }
            var doc = SwaggerDocument.Build(httpConfig, request, docsConfig.Version, docsConfig.Title, XmlComments.TryLoad(docsConfig.XmlCommentsPath));
            string root = request.GetRequestContext()?.VirtualPathRoot ?? "/";
            string docsUrl = root.TrimEnd('/') + "/swagger/docs/" + docsConfig.Version;
            var response = request.CreateResponse(HttpStatusCode.OK);
            response.Content = new StringContent(SwaggerDocument.Html(doc, docsUrl), Encoding.UTF8, "text/html");
            return Task.FromResult(response);
        }
    }
}

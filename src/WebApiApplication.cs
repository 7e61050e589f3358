using Common;
using log4net.Config;
using System.Web.Http;
using velroVik.Filters;
using velroVik.App_Start;

namespace velroVik
{
    public class WebApiApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            // The docs route goes in before the default API route (SwaggerNet.PreStart says why).
            SwaggerNet.PreStart();
            GlobalConfiguration.Configure(WebApiConfig.Register);
            SwaggerNet.PostStart();
            SwaggerConfig.Register();
            // log4net is configured last, so log calls from the earlier startup steps run before
            // it is set up.
            XmlConfigurator.Configure();
        }
    }
}

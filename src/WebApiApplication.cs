using Common;
using log4net.Config;
using System.Web.Http;
using velroVik.Filters;

namespace velroVik
{
    public class WebApiApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            GlobalConfiguration.Configure(WebApiConfig.Register);
            XmlConfigurator.Configure();
        }
    }
}

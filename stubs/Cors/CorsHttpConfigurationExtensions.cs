// Stand-in for Microsoft.AspNet.WebApi.Cors (which NuGet does not serve here): only
// EnableCors(this HttpConfiguration), the call in velroVik's WebApiConfig.
using System.Web.Http;

namespace System.Web.Http
{
    public static class CorsHttpConfigurationExtensions
    {
        /// <summary>
        /// Registers nothing. Called without a policy, EnableCors opens cross-origin access only to
        /// the controllers and actions marked [EnableCors], and velroVik marks none, so CORS would
        /// change no answer: no CORS headers are added and every request runs as without it.
        /// </summary>
        public static void EnableCors(this HttpConfiguration httpConfiguration)
        {
        }
    }
}

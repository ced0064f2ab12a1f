/*
 * Registers one Web API route so that requests such as api/v1/{controller}/5 or
 * api/v1/{controller} reach a controller, with the id segment optional.
 */
using System.Web.Http;

namespace ServiceCenter_Web.appCode
{
    public static class WebApiConfig
    {

        public static void Register(HttpConfiguration config)
        {
            // Web API routes
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/v1/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );


        }
        
    }
}

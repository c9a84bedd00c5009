using System.Collections;
using System.Reflection;
using System.Security.Principal;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.Security;
using Autofac;
using Core.Infrastructure;
using Data.Models;
using MySql.Data.MySqlClient;
using Newtonsoft.Json;

namespace Core
{
    public class MvcApplication : HttpApplication
    {
        protected void Application_Start()
        {
            // MySql.Data 6.9 does not know the charset name "utf8mb3" that MariaDB reports for utf8
            // columns, so it is added to the driver's charset map as another name of "utf8".
            var mapping = (IDictionary)typeof(MySqlConnection).Assembly.GetType("MySql.Data.MySqlClient.CharSetMap")
                .GetField("mapping", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            mapping["utf8mb3"] = mapping["utf8"];

            RouteTable.Routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            RouteTable.Routes.MapRoute("Default", "{controller}/{action}/{id}",
                new { controller = "Home", action = "Index", id = UrlParameter.Optional });

            AutoFacContainer.Register(new ContainerBuilder());
        }

        /// <summary>
        /// Restores the role from the JSON (Login, Role, Id) that AccountService.Login puts into the
        /// forms ticket, so User.IsInRole and Authorize(Roles = ...) work.
        /// </summary>
        protected void Application_PostAuthenticateRequest()
        {
            if (Context.User?.Identity is FormsIdentity identity)
            {
                var user = JsonConvert.DeserializeObject<User>(identity.Ticket.UserData);
                Context.User = new GenericPrincipal(identity, new[] { user.Role });
            }
        }
    }
}

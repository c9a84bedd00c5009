// Stand-in for Autofac.Mvc5 (not served by the package registry here): RegisterControllers and an
// MVC IDependencyResolver that resolves from one Autofac lifetime scope per HTTP request, tagged
// "AutofacWebRequest" so that InstancePerRequest() registrations work.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Mvc;
using Autofac.Builder;
using Autofac.Core.Lifetime;
using Autofac.Features.Scanning;

namespace Autofac.Integration.Mvc
{
    public static class RegistrationExtensions
    {
        /// <summary>Registers every concrete IController named "*Controller" in the assemblies, as itself, new instance per resolve.</summary>
        public static IRegistrationBuilder<object, ScanningActivatorData, DynamicRegistrationStyle> RegisterControllers(
            this ContainerBuilder builder, params Assembly[] controllerAssemblies)
        {
            return builder.RegisterAssemblyTypes(controllerAssemblies)
                .Where(t => typeof(IController).IsAssignableFrom(t) && !t.IsAbstract
                            && t.Name.EndsWith("Controller", StringComparison.Ordinal))
                .AsSelf()
                .InstancePerDependency();
        }
    }

    /// <summary>
    /// Resolves MVC services from a per-request lifetime scope kept in HttpContext.Items;
    /// <see cref="RequestLifetimeHttpModule"/> disposes it at the end of the request.
    /// </summary>
    public class AutofacDependencyResolver : IDependencyResolver
    {
        internal static readonly object ScopeKey = typeof(AutofacDependencyResolver);
        private readonly ILifetimeScope _container;

        public AutofacDependencyResolver(ILifetimeScope container)
        {
            _container = container;
        }

        /// <summary>The current request's scope (begun on first use), or the root container outside a request.</summary>
        public ILifetimeScope RequestLifetimeScope
        {
            get
            {
                var context = HttpContext.Current;
                if (context == null) return _container;
                if (!(context.Items[ScopeKey] is ILifetimeScope scope))
                {
                    scope = _container.BeginLifetimeScope(MatchingScopeLifetimeTags.RequestLifetimeScopeTag);
                    context.Items[ScopeKey] = scope;
                }
                return scope;
            }
        }

        public object GetService(Type serviceType) => RequestLifetimeScope.ResolveOptional(serviceType);

        public IEnumerable<object> GetServices(Type serviceType)
        {
            var enumerableType = typeof(IEnumerable<>).MakeGenericType(serviceType);
            return ((IEnumerable)RequestLifetimeScope.Resolve(enumerableType)).Cast<object>().ToList();
        }
    }

    /// <summary>
    /// Disposes the request's lifetime scope, if one was begun, when the request ends. Mono's
    /// System.Web does not register it from here: Web.config lists it in httpModules.
    /// </summary>
    public class RequestLifetimeHttpModule : IHttpModule
    {
        public void Init(HttpApplication context)
        {
            context.EndRequest += (sender, e) =>
            {
                var items = ((HttpApplication)sender).Context.Items;
                if (items[AutofacDependencyResolver.ScopeKey] is ILifetimeScope scope)
                {
                    items.Remove(AutofacDependencyResolver.ScopeKey);
                    scope.Dispose();
                }
            };
        }

        public void Dispose()
        {
        }
    }
}

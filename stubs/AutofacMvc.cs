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
            if (builder == null) throw new ArgumentNullException(nameof(builder));
            return builder.RegisterAssemblyTypes(controllerAssemblies)
                .Where(t => typeof(IController).IsAssignableFrom(t) && !t.IsAbstract
                            && t.Name.EndsWith("Controller", StringComparison.Ordinal))
                .AsSelf()
                .InstancePerDependency();
        }
    }

    /// <summary>
    /// Resolves MVC services from a per-request lifetime scope kept in HttpContext.Items. Mono's
    /// System.Web has neither HttpContext.AddOnRequestCompleted nor DisposeOnPipelineCompleted, so
    /// the host must call <see cref="DisposeRequestLifetimeScope"/> at the end of each request
    /// (e.g. from Application_EndRequest in Global.asax).
    /// </summary>
    public class AutofacDependencyResolver : IDependencyResolver
    {
        private static readonly object ScopeKey = typeof(AutofacDependencyResolver);
        private readonly ILifetimeScope _container;

        public AutofacDependencyResolver(ILifetimeScope container)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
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

        /// <summary>Disposes the current request's scope, if one was begun. Call once at the end of each request.</summary>
        public static void DisposeRequestLifetimeScope()
        {
            var context = HttpContext.Current;
            if (context?.Items[ScopeKey] is ILifetimeScope scope)
            {
                context.Items.Remove(ScopeKey);
                scope.Dispose();
            }
        }
    }
}

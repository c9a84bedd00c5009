/*
 * Builds the application's Autofac container and gives it to both ASP.NET MVC and Web API as their
 * dependency resolver. Register takes a fresh ContainerBuilder and adds the database context, the
 * controllers, the unit of work, the AutoMapper converters and module, the service classes and the
 * open generic repository. It then builds the container and keeps it in _container. Registrations
 * therefore have to be made before the Build call inside Register.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Mvc;
using Autofac;
using Autofac.Features.Scanning;
using Autofac.Integration.Mvc;
using Autofac.Integration.WebApi;
using Core.Infrastructure.AutoMapper;
using Core.Infrastructure.AutoMapper.TypeConverters;
using Data.Models;
using Data.Repositories.GenericRepository;
using Data.UnitOfWork;
using System.Web.Http;

namespace Core.Infrastructure
{
    public static class AutoFacContainer
    {
        /// <summary>
        /// Set once Register has built the container; the MVC and Web API resolvers both wrap this
        /// same instance.
        /// </summary>
        private static IContainer _container;

        public static void Register(ContainerBuilder containerBuilder)
        {
            // DBContext Instance Per Request
            containerBuilder.RegisterType<LanrevanContext>().As<System.Data.Entity.DbContext>();
            containerBuilder.RegisterType<LanrevanContext>().InstancePerRequest();

            // Controllers
            containerBuilder.RegisterControllers(Assembly.GetExecutingAssembly());
            containerBuilder.RegisterApiControllers(Assembly.GetExecutingAssembly());

            // Unit Of Work
            containerBuilder.RegisterType<UnitOfWork>().As<IUnitOfWork>()
                .InstancePerRequest();

            // Converters
            containerBuilder.RegisterType<QuestionExcelModelQuestionTypeConverter>().AsSelf();
            containerBuilder.RegisterType<TestSolveQuestionViewModelQuestionTypeConverter>().AsSelf();
            containerBuilder.RegisterType<TestTestSolveViewModelTypeConverter>().AsSelf();
            containerBuilder.RegisterType<SolvedQuestionReviewSolvedTestQuestionTypeConverter>().AsSelf();
            containerBuilder.RegisterType<SolvedTestReviewSolvedTestTypeConverter>().AsSelf();
            containerBuilder.RegisterType<SolvedTestAccountLoginSolvedTestViewModelTypeConverter>().AsSelf();

            // AutoMapper
            containerBuilder.RegisterModule(new AutoMapperModule());

            // Services
            RegisterServices(containerBuilder);

            //Repositories
            RegisterRepositories(containerBuilder);

            // Register
            _container = containerBuilder.Build();

            _container.BeginLifetimeScope();

            // Autofac resolver w MVC
            DependencyResolver.SetResolver(new AutofacDependencyResolver(_container));

            // Autofac do WebApi
            GlobalConfiguration.Configuration.DependencyResolver = new AutofacWebApiDependencyResolver(_container);
        }

        private static void RegisterServices(ContainerBuilder containerBuilder)
        {
            var serviceAssembly = Assembly.GetExecutingAssembly();
            // Types are matched by name only. For example, TestService is registered under every
            // interface it implements, such as ITestService, so consumers must depend on the
            // interface rather than the class.
            containerBuilder.RegisterAssemblyTypes(serviceAssembly).Where(t => t.Name.EndsWith("Service")).AsImplementedInterfaces();
        }

        /// <summary>
        /// Maps IRepository&lt;T&gt; to GenericRepository&lt;T&gt; for any entity T. For example,
        /// IRepository&lt;Test&gt; resolves to GenericRepository&lt;Test&gt; without a separate
        /// registration per entity.
        /// </summary>
        private static void RegisterRepositories(ContainerBuilder containerBuilder)
        {
            //wszystkie repositories implementują GenericRepository
            containerBuilder.RegisterGeneric(typeof(GenericRepository<>)).As(typeof(IRepository<>));
        }
    }
}

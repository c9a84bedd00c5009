using System.Collections.Generic;
using Autofac;
using AutoMapper;
using Module = Autofac.Module;

namespace Core.Infrastructure.AutoMapper
{
    public class AutoMapperModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterAssemblyTypes(typeof(AutoMapperModule).Assembly)
                .As<Profile>();

            // The configuration is built once from every Profile found by the assembly scan above,
            // and then shared by all mappers.
            builder.Register(context => new MapperConfiguration(cfg =>
                    {
                        foreach (var profile in context.Resolve<IEnumerable<Profile>>())
                        {
                            cfg.AddProfile(profile);
                        }
                    }))
                .AsSelf()
                .SingleInstance();

            // CreateMapper is given the container's Resolve, so the converters named in
            // ConvertUsing<T> are built through Autofac, not by AutoMapper itself. The lambda's
            // c is only valid during this resolve, so the mapper gets a context resolved from it.
            builder.Register(c => { var context = c.Resolve<IComponentContext>(); return context.Resolve<MapperConfiguration>().CreateMapper(context.Resolve); })
                .As<IMapper>()
                .InstancePerLifetimeScope();

            builder.Register(c => { var context = c.Resolve<IComponentContext>(); return context.Resolve<MapperConfiguration>().CreateMapper(context.Resolve); })
                .As<IMapper>();
        }
    }
}

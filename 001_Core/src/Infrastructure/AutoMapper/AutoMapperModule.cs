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
            // ConvertUsing<T> are built through Autofac, not by AutoMapper itself.
            builder.Register(c => c.Resolve<MapperConfiguration>().CreateMapper(c.Resolve))
                .As<IMapper>()
                .InstancePerLifetimeScope();

            builder.Register(c => c.Resolve<MapperConfiguration>().CreateMapper(c.Resolve))
                .As<IMapper>();
        }
    }
}

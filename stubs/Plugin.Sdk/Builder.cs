// Stand-in of the maker's plug-in SDK: the container builder chain that a plug-in's entry point
// runs, registering the front's services, the logger and the plug-in assembly's parts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reflection;
using Autofac;
using Autofac.Core;
using Awesome.Worker.Base;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Services;
using Resto.Front.Api;
using Serilog;
using Splat;
using ILogger = Serilog.ILogger;
using IFrontPlugin = Plugin.Sdk.Interfaces.IFrontPlugin;

namespace Plugin.Sdk.Extensions.Builder
{
    public static class ContainerBuilderExtensions
    {
        /// <summary>The front's services from PluginContext, and the credentials the front gives for the constants' PIN.</summary>
        public static ContainerBuilder AddIiko(this ContainerBuilder builder)
        {
            builder.RegisterInstance(PluginContext.Operations).ExternallyOwned();
            builder.RegisterInstance(PluginContext.Integration).ExternallyOwned();
            builder.RegisterInstance(PluginContext.Notifications).ExternallyOwned();
            builder.Register(context => context.Resolve<IOperationService>()
                    .AuthenticateByPin(context.Resolve<IGeneralConstantsService>().IikoUserPin))
                .SingleInstance();
            return builder;
        }

        /// <summary>The Serilog logger: the given configuration with the tags, writing a daily file in the front's logs folder.</summary>
        public static ContainerBuilder AddLogger(this ContainerBuilder builder, Func<LoggerConfiguration> configuration,
            Func<IComponentContext, Dictionary<string, string>> getTags)
        {
            builder.Register(context =>
                {
                    var constants = context.Resolve<IGeneralConstantsService>();
                    var loggerConfiguration = configuration()
                        .Enrich.WithProperty("Project", constants.ProjectName)
                        .Enrich.WithProperty("Release", constants.ReleaseVersion);
                    foreach (var tag in getTags(context))
                    {
                        loggerConfiguration.Enrich.WithProperty(tag.Key, tag.Value);
                    }

                    var path = Path.Combine(context.Resolve<IPluginIntegrationService>().GetLogsDirectoryPath(), constants.ProjectName + "-.log");
                    var logger = loggerConfiguration.WriteTo.File(path, rollingInterval: RollingInterval.Day).CreateLogger();
                    Log.Logger = logger;
                    return logger;
                })
                .As<ILogger>()
                .SingleInstance();
            return builder;
        }

        public static ContainerBuilder AddAndRegisterWorkers(this ContainerBuilder builder, Assembly assembly, CompositeDisposable subscription) =>
            builder.AddCreatedOnBuild<BaseWorker>(assembly, (context, worker) => { });

        public static ContainerBuilder AddAndRegisterHandlers(this ContainerBuilder builder, Assembly assembly, CompositeDisposable subscription) =>
            builder.AddCreatedOnBuild<IHandler>(assembly, (context, handler) => { });

        /// <summary>Hands each payment processor to the front; the subscription takes them back.</summary>
        public static ContainerBuilder AddAndRegisterPaymentProcessors(this ContainerBuilder builder, Assembly assembly, CompositeDisposable subscription) =>
            builder.AddCreatedOnBuild<IPaymentProcessor>(assembly,
                (context, processor) => subscription.Add(context.Resolve<IPluginIntegrationService>().RegisterPaymentSystem(processor)));

        public static ContainerBuilder AddAndRegisterChequeTaskProcessor(this ContainerBuilder builder, Assembly assembly, CompositeDisposable subscription) =>
            builder.AddCreatedOnBuild<IChequeTaskProcessor>(assembly,
                (context, processor) => subscription.Add(context.Resolve<IPluginIntegrationService>().RegisterChequeTaskProcessor(processor)));

        public static ContainerBuilder AddPluginConfigurations(this ContainerBuilder builder, IFrontPlugin frontPlugin)
        {
            frontPlugin.Configuration(builder);
            return builder;
        }

        public static ContainerBuilder AddGeneralConstantsService<T>(this ContainerBuilder builder) where T : IGeneralConstantsService
        {
            builder.RegisterType<T>().As<IGeneralConstantsService>().SingleInstance();
            return builder;
        }

        /// <summary>The assembly's services as their interfaces; configuration services as their base class.</summary>
        public static ContainerBuilder RegisterServices(this ContainerBuilder builder, Assembly assembly)
        {
            foreach (var type in assembly.GetLoadableTypes().Where(type => type.IsClass && !type.IsAbstract && type.Name.EndsWith("Service")))
            {
                var registration = builder.RegisterType(type).SingleInstance();
                var baseType = type.BaseType;
                if (baseType is { IsGenericType: true } && baseType.GetGenericTypeDefinition() == typeof(BaseConfigurationService<>))
                {
                    registration.As(baseType);
                }
                else
                {
                    registration.AsImplementedInterfaces();
                }
            }

            return builder;
        }

        /// <summary>Registers the assembly's classes of kind T once each, and creates them when the container is built.</summary>
        private static ContainerBuilder AddCreatedOnBuild<T>(this ContainerBuilder builder, Assembly assembly, Action<IComponentContext, T> onCreated)
        {
            var types = assembly.GetLoadableTypes().Where(type => type.IsClass && !type.IsAbstract && typeof(T).IsAssignableFrom(type)).ToArray();
            foreach (var type in types)
            {
                builder.RegisterType(type).AsSelf().As<T>().SingleInstance();
            }

            builder.RegisterBuildCallback(scope =>
            {
                foreach (var type in types)
                {
                    onCreated(scope, (T)scope.Resolve(type));
                }
            });
            return builder;
        }
    }
}

namespace Plugin.Sdk.Extensions.Container
{
    public static class ContainerExtensions
    {
        public static IContainer SetContainerToLocator(this IContainer container, Action<IContainer> setContainer)
        {
            setContainer(container);
            return container;
        }

        /// <summary>Splat's Locator.Current (and so ReactiveUI's view locator) resolves the container's services from the container.</summary>
        public static IContainer SetReactiveLifetimeScope(this IContainer container)
        {
            var serviceTypes = container.ComponentRegistry.Registrations
                .SelectMany(registration => registration.Services)
                .OfType<TypedService>()
                .Select(service => service.ServiceType)
                .Distinct();
            foreach (var serviceType in serviceTypes)
            {
                Locator.CurrentMutable.Register(() => container.Resolve(serviceType), serviceType);
            }

            return container;
        }

        public static IContainer CreateAllWithPrecreationAttribute(this IContainer container)
        {
            foreach (var registration in container.ComponentRegistry.Registrations
                         .Where(registration => registration.Activator.LimitType.GetCustomAttribute<PrecreationAttribute>() != null))
            {
                container.ResolveService(registration.Services.First());
            }

            return container;
        }

        public static IContainer RunPlugin(this IContainer container, IFrontPlugin frontPlugin, CompositeDisposable subscription)
        {
            frontPlugin.Run(container, subscription);
            return container;
        }
    }
}

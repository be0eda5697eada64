/*
 * Supplies the plugin-specific part of the container setup: logger tags and the registrations for
 * the Dejavoo clients, their configuration and a cache. Run and Stop do nothing here.
 */
using System.Collections.Generic;
using System.Reactive.Disposables;
using Autofac;
using Clients.Dejavoo.Clients;
using Clients.Dejavoo.Interfaces;
using Clients.Dejavoo.Models.Configs;
using LazyCache;
using ReactiveUI;
using Plugin.App.Models;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Services;

namespace Plugin
{
    public class FrontPlugin : IFrontPlugin
    {
        public Dictionary<string, string> GetTags(IComponentContext context)
        {
            // No extra tags, so every call returns a new, empty dictionary.
            return new Dictionary<string, string>();
        }

        public void Configuration(ContainerBuilder builder)
        {
            // One cache instance is shared by every component that resolves IAppCache.
            builder.Register(context => new CachingService()).As<IAppCache>().SingleInstance();

            // Registered without a lifetime, so Autofac creates a new client on each resolve.
            builder.RegisterType<PaymentClient>().As<IPaymentClient>();
            builder.RegisterType<CommonClient>().As<ICommonClient>();
            builder.Register(
                    (context) =>
                    {
                        // The configuration is read again on each resolve of DejavooClientConfig,
                        // so a client gets whichever Server value is current when it is created.
                        var backendConfiguration =
                            context.Resolve<BaseConfigurationService<DejavooConfig>>()
                                .Get();

                        return new DejavooClientConfig()
                        {
                            Server = backendConfiguration.Server
                        };
                    }
                )
                .AsSelf();
        }

        public void Run(IContainer container, CompositeDisposable subscription)
        {
        }

        public void Stop(IContainer container)
        {
        }
    }
}

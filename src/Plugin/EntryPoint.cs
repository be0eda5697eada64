/*
 * Starts the plugin by building an Autofac container through one chain of registration and startup
 * calls, and tears it down again on disposal. The constructor creates the shared
 * CompositeDisposable and the FrontPlugin instance first, because several steps of the chain take
 * them as arguments. Dispose stops the plugin while the container is still alive, then disposes
 * the container, then the subscription, and finally flushes the Serilog logger.
 */
using System;
using System.Reactive.Disposables;
using System.Reflection;
using Plugin;
using Plugin.App.Services;
using Plugin.Sdk.Extensions.Builder;
using Plugin.Sdk.Extensions.Container;
using Plugin.Sdk.Wpf.Extensions;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Serilog;

[assembly: AssemblyVersion(GeneralConstantsService.Version)]
namespace Plugin
{
    [PluginLicenseModuleId(21016318)]
    public sealed class EntryPoint : IFrontPlugin, IDisposable
    {
        private readonly Autofac.IContainer _container;

        private readonly Sdk.Interfaces.IFrontPlugin _frontPlugin;

        private readonly CompositeDisposable _subscription;

        public EntryPoint()
        {
            try
            {
                var assembly = Assembly.GetExecutingAssembly();
                // Made before the chain because the worker, handler, payment processor and cheque
                // task processor registrations all receive it, and Dispose releases it last.
                _subscription = new CompositeDisposable();

                // Made before the container, since its GetTags method is handed to AddLogger and
                // the instance itself goes to AddPluginConfigurations and RunPlugin.
                _frontPlugin = new FrontPlugin();

                _container = new Autofac.ContainerBuilder()
                    .AddIiko()
                    .AddLogger(
                        () => new LoggerConfiguration(),
                        _frontPlugin.GetTags
                    )
                    .AddAndRegisterWorkers(assembly, _subscription)
                    .AddAndRegisterHandlers(assembly, _subscription)
                    .AddPluginConfigurations(_frontPlugin)
                    .AddGeneralConstantsService<GeneralConstantsService>()
                    .AddAndRegisterPaymentProcessors(assembly, _subscription)
                    .AddAndRegisterChequeTaskProcessor(assembly, _subscription)
                    .RegisterScreens(assembly)
                    .RegisterServices(assembly)
                    .Build()
                    .SetContainerToLocator(Sdk.Wpf.PluginContext.SetContainer)
                    .SetReactiveLifetimeScope()
                    .CreateAllWithPrecreationAttribute()
                    .RunPlugin(_frontPlugin, _subscription);
            }
            catch (Exception ex)
            {
                // A failure anywhere in the chain is only logged, so the plugin object still
                // exists but its fields may be left unassigned.
                PluginContext.Log.Error(ex.Message, ex);
            }
        }

        public void Dispose()
        {
            try
            {
                // Each teardown step has its own try block, so a failure in one is logged and the
                // later steps still run.
                _frontPlugin.Stop(_container);
            }
            catch (System.Runtime.InteropServices.InvalidComObjectException e)
            {
                // A COM object that is already invalid is logged as a warning rather than an
                // error.
                PluginContext.Log.Warn(e.Message);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.Message, ex);
            }

            try
            {
                _container.Dispose();
            }
            catch (System.Runtime.InteropServices.InvalidComObjectException e)
            {
                PluginContext.Log.Warn(e.Message);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.Message, ex);
            }

            try
            {
                _subscription.Dispose();
            }
            catch (System.Runtime.InteropServices.InvalidComObjectException e)
            {
                PluginContext.Log.Warn(e.Message);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.Message, ex);
            }

            Log.CloseAndFlush();

            // Written through PluginContext.Log, which is separate from the Serilog logger just
            // closed above.
            PluginContext.Log.Info("Plugin stopped.");
        }
    }
}

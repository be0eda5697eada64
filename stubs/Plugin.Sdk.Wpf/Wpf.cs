// Stand-in of the maker's WPF SDK: dialogs in plain WPF windows, the router screen hosting a view,
// the container hand-over, screen and theme helpers, a converter, and the admin check.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using Autofac;
using Autofac.Core;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Wpf.Enums;
using Plugin.Sdk.Wpf.Interfaces;
using Plugin.Sdk.Wpf.Services;
using Plugin.Sdk.Wpf.ViewModels;
using ReactiveUI;
using Resto.Front.Api.UI;

namespace Plugin.Sdk.Wpf
{
    public static class PluginContext
    {
        public static IContainer Container { get; private set; }

        public static void SetContainer(IContainer container) => Container = container;
    }
}

namespace Plugin.Sdk.Wpf.Enums
{
    /// <summary>How the front treats its own screen while a dialog is open.</summary>
    public enum ProcessAttachingType
    {
        None,
        StartProcessing,
    }
}

namespace Plugin.Sdk.Wpf.Helpers
{
    public static class ScreenHelper
    {
        /// <summary>The work area of the primary screen.</summary>
        public static Rect GetPrimaryScreen() => SystemParameters.WorkArea;
    }
}

namespace Plugin.Sdk.Wpf.ViewModels
{
    /// <summary>The screen of a dialog: the window that shows the routed view.</summary>
    public class AppRouterScreen : ReactiveObject, IScreen
    {
        public AppRouterScreen(Window view)
        {
            View = view;
        }

        public RoutingState Router { get; } = new RoutingState();

        public Window View { get; }
    }
}

namespace Plugin.Sdk.Wpf.Interfaces
{
    public interface IDialogService
    {
        void ShowDialog<TViewModel>(ProcessAttachingType attachingType, Rect screen, params Parameter[] parameters) where TViewModel : class;
        bool ShowYesNo(string title, string message, string yes, string no);
        void ShowNotification(string title, string message, string button);
    }
}

namespace Plugin.Sdk.Wpf.Services
{
    public class DialogService : IDialogService
    {
        private readonly ILifetimeScope _scope;

        public DialogService(ILifetimeScope scope)
        {
            _scope = scope;
        }

        /// <summary>Opens a modal window on the screen with the view that ReactiveUI finds for the view model.</summary>
        public void ShowDialog<TViewModel>(ProcessAttachingType attachingType, Rect screen, params Parameter[] parameters) where TViewModel : class
        {
            var window = new Window { Left = screen.Left, Top = screen.Top, Width = screen.Width, Height = screen.Height, WindowStyle = WindowStyle.None };
            var hostScreen = new AppRouterScreen(window);
            var viewModel = _scope.Resolve<TViewModel>(parameters.Append(new TypedParameter(typeof(IScreen), hostScreen)));
            var view = ViewLocator.Current.ResolveView(viewModel) ?? throw new InvalidOperationException("No view for " + typeof(TViewModel).Name);
            view.ViewModel = viewModel;
            window.Content = view;
            window.ShowDialog();
        }

        public bool ShowYesNo(string title, string message, string yes, string no) =>
            MessageBox.Show(message + "\n\n" + yes + " / " + no, title, MessageBoxButton.YesNo) == MessageBoxResult.Yes;

        public void ShowNotification(string title, string message, string button) => MessageBox.Show(message, title);
    }

    /// <summary>The maker's themes are not here: views keep WPF's own look, with a touch-sized font.</summary>
    public class ResourceService
    {
        public void SetTheme(ResourceDictionary resources) => resources[SystemFonts.MessageFontSizeKey] = 16d;
    }
}

namespace Plugin.Sdk.Wpf.Converters
{
    /// <summary>true → Hidden, false → Visible.</summary>
    public class TrueToHiddenConverter : IBindingTypeConverter
    {
        public int GetAffinityForObjects(Type fromType, Type toType) => fromType == typeof(bool) && toType == typeof(Visibility) ? 100 : 0;

        public bool TryConvert(object from, Type toType, object conversionHint, out object result)
        {
            result = from is true ? Visibility.Hidden : Visibility.Visible;
            return true;
        }
    }
}

namespace Plugin.Sdk.Wpf.Extensions
{
    public static class WpfExtensions
    {
        /// <summary>Passes when the front says the current user has administrator rights.</summary>
        public static bool CheckAdminPermission(this IViewManager viewManager)
        {
            var operations = Resto.Front.Api.PluginContext.Operations;
            return operations.IsAdministrator(operations.GetCurrentUser());
        }

        /// <summary>Each view as IViewFor of its view model, the routable view models, and the dialog and theme services.</summary>
        public static ContainerBuilder RegisterScreens(this ContainerBuilder builder, Assembly assembly)
        {
            foreach (var type in assembly.GetLoadableTypes().Where(type => type.IsClass && !type.IsAbstract))
            {
                var viewFor = type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IViewFor<>));
                if (viewFor != null)
                {
                    builder.RegisterType(type).As(viewFor);
                }
                else if (typeof(IRoutableViewModel).IsAssignableFrom(type))
                {
                    builder.RegisterType(type).AsSelf();
                }
            }

            builder.RegisterType<DialogService>().As<IDialogService>().SingleInstance();
            builder.RegisterType<ResourceService>().AsSelf().SingleInstance();
            return builder;
        }
    }
}

/*
 * Adds the plugin's buttons to the front's plugin menu: tip adjustment and terminal settings. Each
 * press opens its dialog with the front's view manager. The buttons are removed on dispose.
 */
using System.Reactive.Disposables;
using Plugin.App.Interfaces;
using Plugin.Sdk.Interfaces;
using Resto.Front.Api;

namespace Plugin.App.Handlers
{
    public sealed class PluginMenuHandler : IHandler
    {
        private readonly CompositeDisposable _buttons;

        public PluginMenuHandler(IPluginIntegrationService integrationService, IViewService viewService)
        {
            _buttons = new CompositeDisposable(
                integrationService.AddButtonToPluginsMenu("Dejavoo: adjust tips", x => viewService.ShowAdjustmentTips(x.vm)),
                integrationService.AddButtonToPluginsMenu("Dejavoo: terminal settings", x => viewService.ShowDejavooConfiguration(x.vm)));
        }

        public void Dispose()
        {
            _buttons.Dispose();
        }
    }
}

/*
 * Opens the plugin's dialogs on the primary screen through the dialog service. It passes the
 * front's view manager to each view model as a named Autofac parameter. The terminal configuration
 * dialog opens only when the view manager's admin check passes; otherwise an error notification is
 * shown. The tip adjustment dialog has no such check.
 */
using Plugin.App.Interfaces;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Wpf.Extensions;
using Plugin.Sdk.Wpf.Helpers;
using Plugin.Sdk.Wpf.Interfaces;
using Resto.Front.Api.UI;
using Plugin.App.Wpf;
using Plugin.Sdk.Wpf.Enums;

namespace Plugin.App.Services
{
    public class ViewService : IViewService
    {
        private readonly IDialogService _dialogService;

        public ViewService(IDialogService dialogService)
        {
            _dialogService = dialogService;
        }

        public void ShowDejavooConfiguration(IViewManager viewManager)
        {
            if (viewManager.CheckAdminPermission())
            {
                // The parameter name "viewManager" must match the view model's constructor
                // argument name, or Autofac cannot supply it.
                _dialogService.ShowDialog<DejavooConfiguratorViewModel>(ProcessAttachingType.StartProcessing,
                ScreenHelper.GetPrimaryScreen(),
                new Autofac.NamedParameter("viewManager", viewManager));
            }
            else
            {
                _dialogService.ShowNotification("Error", "To save data, you must use a PIN code for a user with administrator rights.", "Back");
            }
        }

        public void ShowAdjustmentTips(IViewManager viewManager)
        {
            _dialogService.ShowDialog<AdjustmentTipsViewModel>(ProcessAttachingType.StartProcessing,
                ScreenHelper.GetPrimaryScreen(),
                new Autofac.NamedParameter("viewManager", viewManager));
        }
    }
}

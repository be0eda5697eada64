/*
 * Settles the batch of every configured terminal when the front closes the cash shift. A failed
 * settlement is logged and does not stop the shift from closing.
 */
using System;
using Plugin.App.Interfaces;
using Plugin.Sdk.Interfaces;
using Resto.Front.Api;
using Serilog;

namespace Plugin.App.Handlers
{
    public sealed class CashShiftHandler : IHandler
    {
        private readonly IDisposable _subscription;

        public CashShiftHandler(ILogger logger, INotificationService notificationService, IDejavooTerminalService terminalService)
        {
            _subscription = notificationService.CashShiftClosing.Subscribe(_ =>
            {
                try
                {
                    logger.Information("[CashShiftHandler] The cash shift is closing, settling the terminals.");
                    terminalService.Settle();
                }
                catch (Exception e)
                {
                    logger.Error(e, e.Message);
                }
            });
        }

        public void Dispose()
        {
            _subscription.Dispose();
        }
    }
}

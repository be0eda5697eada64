/*
 * Hooks into the front's cheque printing. Before a cheque is printed, it fetches the cheque's
 * order through the operation service and hands that order's payments to the print service, whose
 * result goes back to the front. After printing, it only logs the call.
 */
using Plugin.App.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.UI;
using Serilog;

namespace Plugin.App.Processors
{
    /// <summary>
    /// Adds the card slip of the order's card payments after the receipt the front prints.
    /// </summary>
    public sealed class DejavooChequeTaskProcessor : IChequeTaskProcessor
    {
        private readonly ILogger _logger;
        private readonly IOperationService _operationService;
        private readonly IDejavooPrintService _printService;

        public DejavooChequeTaskProcessor(ILogger logger, IOperationService operationService, IDejavooPrintService printService)
        {
            _logger = logger;
            _operationService = operationService;
            _printService = printService;
        }

        /// <summary>
        /// A cheque with no order gets nothing after it.
        /// </summary>
        public BeforeDoCheckActionResult BeforeDoCheckAction(IChequeTask chequeTask, IViewManager viewManager)
        {
            _logger.Information("Call {MethodName}", nameof(BeforeDoCheckAction));

            // OrderId is nullable, and the pattern binds orderId only when it holds a value, so no
            // order lookup runs for a cheque without one.
            if (chequeTask.OrderId is not { } orderId)
            {
                return new BeforeDoCheckActionResult();
            }

            return _printService.GetOfflinePayment(_operationService.GetOrderById(orderId).Payments);
        }

        public void AfterDoCheckAction(IChequeTask chequeTask, IViewManager viewManager)
        {
            _logger.Information("Call {MethodName}", nameof(AfterDoCheckAction));
        }
    }
}

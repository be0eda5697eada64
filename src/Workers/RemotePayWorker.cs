/*
 * Polls the terminal service every three seconds, handing it the front's operation service so it
 * can carry out remote payment requests. Polling begins as soon as the worker is constructed. An
 * exception in one tick is logged and not rethrown.
 */
using Awesome.Worker.Base;
using Plugin.App.Interfaces;
using Resto.Front.Api;
using Serilog;
using System;

namespace Plugin.App.Workers
{
    public class RemotePayWorker : BaseWorker
    {
        private readonly IOperationService _operationService;
        private readonly IDejavooTerminalService _terminalService;
        public RemotePayWorker(ILogger logger, IOperationService operationService,  IDejavooTerminalService terminalService) : base(nameof(RemotePayWorker), TimeSpan.FromSeconds(3), false, logger)
        {
            _operationService = operationService;
            _terminalService = terminalService;
            // Both fields are assigned before Start, so the first tick never sees them unset.
            Start();
        }

        public override void Elapsed()
        {
            try
            {
                _terminalService.RemotePay(_operationService);
            }
            catch (Exception e)
            {
                Logger.Error(e, e.Message);
            }
        }
    }
}

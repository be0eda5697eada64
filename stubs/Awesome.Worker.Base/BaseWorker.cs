// Stand-in of the maker's worker base (Awesome.Worker.Base): a named background job whose Elapsed
// runs on a timer every interval, one tick at a time, from Start until the worker is disposed.
using System;
using System.Threading;
using Serilog;

namespace Awesome.Worker.Base
{
    public abstract class BaseWorker : IDisposable
    {
        private readonly string _name;
        private readonly TimeSpan _interval;
        private readonly Timer _timer;
        private volatile bool _disposed;

        /// <param name="autoStart">Start at once; a worker that sets its own fields first passes false and calls Start itself.</param>
        protected BaseWorker(string name, TimeSpan interval, bool autoStart, ILogger logger)
        {
            _name = name;
            _interval = interval;
            Logger = logger;
            _timer = new Timer(_ => Tick());
            if (autoStart)
            {
                Start();
            }
        }

        protected ILogger Logger { get; }

        public abstract void Elapsed();

        public void Start()
        {
            Logger.Information("Worker {Name} started with interval {Interval}.", _name, _interval);
            _timer.Change(_interval, Timeout.InfiniteTimeSpan);
        }

        private void Tick()
        {
            try
            {
                Elapsed();
            }
            catch (Exception e)
            {
                Logger.Error(e, "Worker {Name} failed.", _name);
            }

            // The next tick is armed only after this one ends, so ticks never overlap.
            lock (_timer)
            {
                if (!_disposed)
                {
                    _timer.Change(_interval, Timeout.InfiniteTimeSpan);
                }
            }
        }

        public virtual void Dispose()
        {
            lock (_timer)
            {
                _disposed = true;
                _timer.Dispose();
            }
        }
    }
}

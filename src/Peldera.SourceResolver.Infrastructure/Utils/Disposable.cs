/*
 * Wraps an action so it runs at most once, even under concurrent Dispose calls; an exception from
 * the action is logged as a warning and swallowed.
 */
using Peldera.Logging.Abstractions.Interfaces;

namespace Peldera.SourceResolver.Infrastructure.Utils
{
    public sealed class Disposable : IDisposable
    {
        private int _isDisposedWhenNotZero = 0;
        private readonly Action _disposeOperation;
        private readonly IExtendedLogger _logger;

        /// <summary>
        /// Its action cannot throw, so the null logger is never used.
        /// </summary>
        public static readonly IDisposable Empty = new Disposable(() => { }, logger: null!);

        public Disposable(Action disposeOperation, IExtendedLogger logger)
        {
            _disposeOperation = disposeOperation;
            _logger = logger;
        }

        public void Dispose()
        {
            // CompareExchange flips the flag from 0 to 1 atomically, so only the first caller runs
            // the action; later calls return at once, even if that first run failed.
            if (Interlocked.CompareExchange(ref _isDisposedWhenNotZero, 1, 0) == 0)
            {
                try
                {
                    _disposeOperation();
                }
                catch (Exception e)
                {
                    _logger.Warning("Could not perform the specified dispose operation due to an error", e);
                }
            }
        }
    }
}

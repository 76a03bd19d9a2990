/*
 * Stores scan arguments for each async flow in an AsyncLocal. The arguments pass through
 * Sanitizers.SanitizeScanArguments on write, so every reader gets the sanitized result. A flow
 * with nothing set reads null, and a value set inside a called async method does not flow back to
 * its caller.
 */
using System.Threading;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.Utils;

namespace Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;

public sealed class ScanArgumentsProvider : IScanArgumentsProvider
{
    private readonly AsyncLocal<IScanArguments> _scanArguments;
    private readonly IExtendedLogger _logger;

    public ScanArgumentsProvider(IExtendedLogger logger)
    {
        _scanArguments = new AsyncLocal<IScanArguments>();
        _logger = logger;
    }
    
    public void SetScanArguments(IScanArguments scanArguments)
    {
        _scanArguments.Value = Sanitizers.SanitizeScanArguments(scanArguments, _logger);
    }

    public IScanArguments GetScanArguments()
    {
        return _scanArguments.Value;
    }
}

/*
 * Declares storing and reading the current scan arguments, with no reset.
 */
namespace Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;

public interface IScanArgumentsProvider
{
    void SetScanArguments(IScanArguments scanArguments);
    IScanArguments GetScanArguments();
}

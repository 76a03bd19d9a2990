using Peldera.Infra;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;

namespace Peldera.SourceResolver.PackageManagersDomain.StoreScanFiles;

/// <summary>
/// Service for storing scan files.
/// </summary>
public interface IStoreScanFiles
{
    /// <summary>
    /// Store a group of files.
    /// </summary>
    /// <param name="workingDirectory">The project base directory.</param>
    /// <param name="scanArguments">Scan arguments given in the scan command execution.</param>
    /// <param name="filesRelativePaths">Group of files to store.</param>
    Task Store(string workingDirectory, IScanArguments scanArguments, IEnumerable<string> filesRelativePaths);
}

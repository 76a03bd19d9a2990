/*
 * Reads a lock file from disk and passes it through a parser and then a converter, which writes
 * the dependencies into the supplied resolution service. The converter receives the parser
 * instance itself, so parsing must finish before conversion starts and the two share the parser's
 * state.
 */
using System.IO.Abstractions;
using System.Threading.Tasks;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.FileSystem;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.RubyGems.LockFileProcessor.Parser;

namespace Peldera.SourceResolver.RubyGems.LockFileProcessor;

public sealed class RubyGemsLockFileProcessor : IRubyGemsLockFileProcessor
{
    private readonly IFileSystem _fileSystem;
    private readonly IRubyGemsLockFileParser _parser;
    private readonly IRubyGemsLockFileConverter _converter;
    private readonly IExtendedLogger _logger;
    private CancellationTokenContext _cancellationToken;

    public RubyGemsLockFileProcessor(IFileSystem fileSystem, IRubyGemsLockFileParser parser, IRubyGemsLockFileConverter converter, IExtendedLogger logger, ICancellationTokenProvider cancellationTokenProvider)
    {
        _fileSystem = fileSystem;
        _parser = parser;
        _converter = converter;
        _logger = logger;
        // The scan-wide cancellation context is fetched once at construction, and its combined
        // token cancels the file read.
        _cancellationToken = cancellationTokenProvider.GetScanCancellationToken();
    }
    
    public async Task ProcessLockFile(IDependencyResolutionService resolutionService, string lockFilePath, bool isDevelopment)
    {
        var lockFileContent = await _fileSystem.ReadFileAsync(lockFilePath, _logger, _cancellationToken.ScanCombinedCancellationToken);

        _logger.Debug("Processing lock file '" + lockFilePath + "'");
        // Must run before FillDependencies, which reads what this call leaves in the parser.
        _parser.ProcessFile(lockFileContent, lockFilePath);
        _converter.FillDependencies(_parser, resolutionService, isDevelopment);
    }
}

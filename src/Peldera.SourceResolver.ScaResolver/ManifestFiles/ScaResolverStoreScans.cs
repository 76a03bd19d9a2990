/*
 * Reads the listed scan files from disk into memory streams and adds each one to the
 * manifest-files provider. Store goes through the relative paths in order and resolves each
 * against the working directory. Missing files are logged as warnings and skipped. The same path
 * listed twice is added twice, and scanArguments is not used.
 */
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Threading.Tasks;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.StoreScanFiles;

namespace Peldera.SourceResolver.ScaResolver.ManifestFiles;

internal sealed class ScaResolverStoreScans : IStoreScanFiles
{
    private readonly IManifestFilesContextProvider _manifestFilesContextProvider;

    private readonly IFileSystem _fileSystem;

    private readonly IExtendedLogger _logger;

    public ScaResolverStoreScans(IManifestFilesContextProvider manifestFilesContextProvider, IFileSystem fileSystem, IExtendedLogger logger)
    {
        _manifestFilesContextProvider = manifestFilesContextProvider;
        _fileSystem = fileSystem;
        _logger = logger;
    }

    public async Task Store(string workingDirectory, IScanArguments scanArguments, IEnumerable<string> filesRelativePaths)
    {
        foreach (var fileRelativePath in filesRelativePaths)
        {
            var fileAbsolutePath = _fileSystem.Path.Combine(workingDirectory, fileRelativePath);
            if (!_fileSystem.File.Exists(fileAbsolutePath))
            {
                _logger.Warning($"File: {fileRelativePath} does not exist");
                continue;
            }

            // The disk stream is disposed at the end of each loop pass, once
            // CopyToNewMemoryStreamAsync has finished with it, so only the memory stream outlives
            // the iteration.
            await using var fileStream = _fileSystem.File.OpenRead(fileAbsolutePath);
            var memoryStream = await fileStream.CopyToNewMemoryStreamAsync();

            _manifestFilesContextProvider.AddManifest(ManifestFile.Create(fileRelativePath, memoryStream));
        }
    }
}

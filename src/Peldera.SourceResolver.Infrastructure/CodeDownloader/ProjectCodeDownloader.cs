/*
 * Fetches a scan's project archive and unpacks it into the project folder. The archive comes
 * either from a presigned URL that the repostore gRPC service returns, or straight from the scan's
 * download URL with the scan's own headers. Polly retries the download with exponential backoff.
 * The stream is written to a randomly named zip file, which is checked against the extraction
 * budget and the scan filters, extracted, and then deleted. When the files-group flag is on, a
 * second pass fetches the binaries archive the same way into the same folder. A missing binaries
 * archive is only logged; every other failure is logged and rethrown as ProjectDownloadException.
 */
using System.Buffers;
using System.IO.Abstractions;
using Grpc.Core;
using Polly;
using Peldera.Logging.Metrics.Extensions;
using GrpcRepostoreSourcesFetcher;
using ICSharpCode.SharpZipLib.Zip;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.CodeDownloader.ZipFileFilter;
using Peldera.SourceResolver.Infrastructure.FeatureFlags;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;

namespace Peldera.SourceResolver.Infrastructure.CodeDownloader;

public sealed class ProjectCodeDownloader : IProjectCodeDownloader
{
    private readonly IExtendedLogger _logger;
    private readonly IFileSystem _fileSystem;
    /// <summary>
    /// Passed to WaitAndRetryAsync as the retry count, so the download can run this many times plus
    /// the first attempt.
    /// </summary>
    private readonly int _maximumNumberOfAttempts;
    /// <summary>
    /// Captured once in the constructor. Its combined token cancels the copy of the download to
    /// disk.
    /// </summary>
    private readonly CancellationTokenContext _scanCancellationToken;
    private readonly RepostoreSourcesFetcherService.RepostoreSourcesFetcherServiceClient _repostoreSourcesFetcherServiceClient;
    private readonly IFeatureFlagsProvider _featureFlagsProvider;
    private readonly HttpClient _httpClient;
    private readonly ISourceResolverConfiguration _sourceResolverConfiguration;
    private readonly IArchiveExtractionCollector _archiveExtractionCollector;

    /// <summary>
    /// Convenience overload that allows 5 retries and creates a new HttpClient for this instance.
    /// </summary>
    public ProjectCodeDownloader(IExtendedLogger logger, ICancellationTokenProvider cancellationTokenProvider,
        IFileSystem fileSystem, RepostoreSourcesFetcherService.RepostoreSourcesFetcherServiceClient repostoreSourcesFetcherServiceClient, IFeatureFlagsProvider featureFlagsProvider, ISourceResolverConfiguration sourceResolverConfiguration, IArchiveExtractionCollector archiveExtractionCollector, int maximumNumberOfAttempts = 5)
        : this(logger, cancellationTokenProvider, fileSystem, repostoreSourcesFetcherServiceClient, featureFlagsProvider, maximumNumberOfAttempts, new HttpClient(), sourceResolverConfiguration, archiveExtractionCollector) { }

    public ProjectCodeDownloader(IExtendedLogger logger, ICancellationTokenProvider cancellationTokenProvider,
        IFileSystem fileSystem, RepostoreSourcesFetcherService.RepostoreSourcesFetcherServiceClient repostoreSourcesFetcherServiceClient, IFeatureFlagsProvider featureFlagsProvider, int maximumNumberOfAttempts,
        HttpClient httpClient, ISourceResolverConfiguration sourceResolverConfiguration, IArchiveExtractionCollector archiveExtractionCollector)
    {
        _logger = logger;
        _fileSystem = fileSystem;
        _maximumNumberOfAttempts = maximumNumberOfAttempts;
        _scanCancellationToken = cancellationTokenProvider.GetScanCancellationToken();
        _repostoreSourcesFetcherServiceClient = repostoreSourcesFetcherServiceClient;
        _featureFlagsProvider = featureFlagsProvider;
        _httpClient = httpClient;
        _sourceResolverConfiguration = sourceResolverConfiguration;
        _archiveExtractionCollector = archiveExtractionCollector;
    }

    public async Task DownloadAndExtractCode(IScanArguments scanArguments, string projectFolderPath)
    {
        // Zero when the request timestamp was never set, so the start metric and the log line
        // still get a value.
        var requestElapsedTime = ExtractElapsedTime(scanArguments.RequestTimestampUtc);

        bool replaceWorkerProjectDownloadEnabled = scanArguments.ReplaceWorkerProjectDownloadEnabled;
        bool filesGroupUploadEnabled = _featureFlagsProvider.GetFeatureFlags().FilesGroupUploadEnabled;

        // This label is used only in logs and error messages. Either flag also sends
        // DownloadRemoteZipFile down the repostore branch, so the label matches the real source.
        var source = replaceWorkerProjectDownloadEnabled || filesGroupUploadEnabled ? "repostore" : scanArguments.ProjectDownloadUrl.ToString();

        _logger.Info($"Starting dependency resolution after {requestElapsedTime:g}",
            new { ElapsedSeconds = requestElapsedTime.TotalSeconds, SourceType = source });

        _logger.BuildMetric("ScanTimeToStart")
            .WithMillisecondsValue(requestElapsedTime.TotalMilliseconds)
            .Send();

        string zipFilePath;
        try
        {
            // Directory and path setup gets its own catch so that its error message names the
            // stage that failed.
            CreateDirectoryIfDoesNotExists(projectFolderPath);
            zipFilePath = CreateZipFilePath(projectFolderPath);
        }
        catch (Exception exception)
        {
            var errorMessage = $"Failed to download project sources from {source} when creating zip directory";
            _logger.Error(errorMessage, exception);
            throw new ProjectDownloadException(errorMessage, exception);
        }

        try
        {
            // The first pass asks for sources (binaries false). await using keeps the HTTP stream
            // open until the archive is stored and extracted, then disposes it.
            await using var remoteZipFile = await DownloadRemoteZipFileAndRetryOnFailure(scanArguments, false, replaceWorkerProjectDownloadEnabled, filesGroupUploadEnabled);
            await StoreRemoteZipFileInDisk(remoteZipFile, zipFilePath);
            ExtractAndDeleteZipFile(zipFilePath, projectFolderPath, scanArguments.ScanFilters);
        }
        catch (Exception exception)
        {
            var errorMessage = $"Failed to download project sources from {source}";
            _logger.Error(errorMessage, exception);
            throw new ProjectDownloadException(errorMessage, exception);
        }

        // Second pass, for binaries only. Reusing zipFilePath works because
        // ExtractAndDeleteZipFile deletes the file in its finally block, and FileMode.Create would
        // overwrite it anyway.
        if (filesGroupUploadEnabled)
        {
            try
            {
                await using var remoteZipFileFilesGroup = await DownloadRemoteZipFileAndRetryOnFailure(scanArguments, true, replaceWorkerProjectDownloadEnabled, true);
                await StoreRemoteZipFileInDisk(remoteZipFileFilesGroup, zipFilePath);
                ExtractAndDeleteZipFile(zipFilePath, projectFolderPath, scanArguments.ScanFilters);
            }
            catch (ProjectBinariesDownloadException projectBinariesDownloadException)
            {
                _logger.Info(projectBinariesDownloadException.Message, projectBinariesDownloadException);
            }
            catch (Exception exception)
            {
                var errorMessageFilesGroup = "Failed to download project binaries sources from repostore";
                _logger.Error(errorMessageFilesGroup, exception);
                throw new ProjectDownloadException(errorMessageFilesGroup, exception);
            }
        }
    }

    private void ExtractAndDeleteZipFile(string zipFilePath, string destinationDirectoryPath, string scanFilters)
    {
        // A new budget is created for each archive, so the limits apply to each archive separately
        // and not to both passes together.
        var extractionBudget = new ExtractionBudget(_sourceResolverConfiguration);
        try
        {
            using var fileStream = new FileStream(zipFilePath, FileMode.Open, FileAccess.Read);
            using var zipFile = new ZipFile(fileStream);
            // Makes the ZipFile close the underlying file stream when it is disposed.
            zipFile.IsStreamOwner = true;
            ExtractZipFileToDirectory(zipFile, destinationDirectoryPath, scanFilters, extractionBudget);
        }
        catch (Exception exception)
        {
            _logger.Warning($"Failed to extract the downloaded project archive file ({zipFilePath}) to the specified path: {destinationDirectoryPath}", exception);
            throw;
        }
        finally
        {
            // Metrics are collected on success and on failure alike, so a rejected archive still
            // reports the counts the budget reached.
            _archiveExtractionCollector.CollectArchiveExtractionMetrics(extractionBudget);
            try
            {
                // A failed delete is only logged, so it never replaces the extraction result or
                // the exception already being rethrown.
                if (_fileSystem.File.Exists(zipFilePath))
                {
                    _fileSystem.File.Delete(zipFilePath);
                }
            }
            catch (Exception exception)
            {
                _logger.Warning($"Failed to delete the temporary project archive file from {zipFilePath}", exception);
            }
        }
    }

    private void CreateDirectoryIfDoesNotExists(string projectFolderPath)
    {
        if (!_fileSystem.Directory.Exists(projectFolderPath))
        {
            _fileSystem.Directory.CreateDirectory(projectFolderPath);
        }
    }

    private async Task StoreRemoteZipFileInDisk(Stream remoteZipFile, string zipFilePath)
    {
        // Pooled 64 KiB buffer. Returning it with clearArray zeroes it before anyone else can rent
        // it.
        var buffer = ArrayPool<byte>.Shared.Rent(65536);
        try
        {
            await using var fileStream = _fileSystem.FileStream.New(zipFilePath, FileMode.Create, FileAccess.Write, FileShare.Read);
            int bytesRead;
            // Copies until ReadAsync returns 0. Any error, cancellation included, reaches callers
            // as an IOException that wraps the original.
            while ((bytesRead = await remoteZipFile.ReadAsync(buffer.AsMemory(), _scanCancellationToken.ScanCombinedCancellationToken)) > 0)
            {
                await fileStream.WriteAsync(buffer.AsMemory(0, bytesRead),
                    _scanCancellationToken.ScanCombinedCancellationToken);
            }
        }
        catch (Exception exception)
        {
            throw new IOException("Failed to store remote zip file (stream) in disk.", exception);
        }
        finally
        {
            ArrayPool<byte>.Shared.Return(buffer, clearArray: true);
        }
    }

    private async Task<Stream> DownloadRemoteZipFileAndRetryOnFailure(IScanArguments scanArguments, bool binaries, bool replaceWorkerProjectDownloadEnabled, bool filesGroupUploadEnabled)
    {
        // Retries when the returned stream can't be read, or on any exception except
        // ProjectBinariesDownloadException. The waits are 2^attempt seconds: with 5 retries that
        // is 2, 4, 8, 16 and 32 s, up to 62 s in total. If the last result is still unreadable,
        // Polly returns that stream instead of throwing.
        var policy = Policy.HandleResult<Stream>(stream => !stream.CanRead)
            .Or<Exception>(ex => ex is not ProjectBinariesDownloadException)
            .WaitAndRetryAsync(_maximumNumberOfAttempts, retryAttempt =>
                TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));

        return await policy.ExecuteAsync(() => DownloadRemoteZipFile(scanArguments, binaries, replaceWorkerProjectDownloadEnabled, filesGroupUploadEnabled));
    }

    private async Task<Stream> DownloadRemoteZipFile(IScanArguments scanArguments, bool binaries, bool replaceWorkerProjectDownloadEnabled, bool filesGroupUploadEnabled)
    {
        // Repostore branch: get a presigned URL over gRPC, then make a plain GET without the
        // scan's headers. A retry asks for a new URL each time.
        if (replaceWorkerProjectDownloadEnabled || filesGroupUploadEnabled)
        {
            var repostoreSourcesPresignedUrl =
                await GetRepostoreSources(scanArguments.TenantId.ToString(), scanArguments.ScanId.ToString(), binaries);
            var response = await _httpClient.GetAsync(repostoreSourcesPresignedUrl);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStreamAsync();
        }

        // Direct branch: request the scan's own download URL with every header the scan supplied.
        using var projectDownloadRequest = new HttpRequestMessage(HttpMethod.Get, scanArguments.ProjectDownloadUrl);
        if (scanArguments.Headers != null)
        {
            foreach (var (headerKey, headerValue) in scanArguments.Headers)
            {
                // The request collection rejects content headers such as Content-Type. Those are
                // attached to an empty StringContent body instead.
                if (!projectDownloadRequest.Headers.TryAddWithoutValidation(headerKey, headerValue))
                {
                    var content = new StringContent(string.Empty);
                    content.Headers.TryAddWithoutValidation(headerKey, headerValue);
                    projectDownloadRequest.Content = content;
                }
            }
        }

        var projectDownloadResponse = await _httpClient.SendAsync(projectDownloadRequest);
        projectDownloadResponse.EnsureSuccessStatusCode();
        return await projectDownloadResponse.Content.ReadAsStreamAsync();
    }

    private async Task<string> GetRepostoreSources(string tenantId, string scanId, bool binaries)
    {
        try
        {
            var request = new GetSourcesForScanRequest { TenantId = tenantId, ScanId = scanId };
            // Each call, and so each retry, sends a new correlation id.
            var headers = new Metadata
            {
                new Metadata.Entry("x-correlation-id", Guid.NewGuid().ToString()),
                new Metadata.Entry("x-service-name", "source-resolver")
            };
            var response = !binaries
                ? await _repostoreSourcesFetcherServiceClient.GetSourcesForScanAsync(request, headers)
                : await _repostoreSourcesFetcherServiceClient.GetSCABinariesForScanAsync(request, headers);
            // An empty URL has different results. For binaries it throws
            // ProjectBinariesDownloadException, which is not retried and is logged as info. For
            // sources it throws a plain Exception, which the policy retries.
            if (string.IsNullOrWhiteSpace(response.PresignedURL))
            {
                var warningMessage = !binaries ? "No project sources to fetch from repostore" : "No project binaries sources to fetch from repostore";
                _logger.Warning(warningMessage);
                throw binaries ? new ProjectBinariesDownloadException(warningMessage, null) : new Exception(warningMessage);
            }
            return response.PresignedURL;
        }
        catch (Exception exception)
        {
            var warningMessage = !binaries ? "Failed to fetch project sources from repostore" : "Failed to fetch project binaries sources from repostore";
            _logger.Warning(warningMessage, exception);
            throw;
        }
    }
    private TimeSpan ExtractElapsedTime(DateTime requestTimestampUtc)
    {
        try
        {
            // Duration() gives the absolute value, so a timestamp 3 s in the future yields 3 s,
            // not -3 s. An unset (default) timestamp yields zero.
            return requestTimestampUtc != default ? (DateTime.UtcNow - requestTimestampUtc).Duration() : TimeSpan.Zero;
        }
        catch (Exception ex)
        {
            _logger.Warning("Failed to extract elapsed time", ex);
            return TimeSpan.Zero;
        }
    }

    private string CreateZipFilePath(string scanDirectory)
    {
        // The "N" format gives 32 hex digits with no hyphens. A new name on each call keeps
        // archives in the same folder from clashing.
        var zipFileName = Guid.NewGuid().ToString("N");
        return _fileSystem.Path.Combine(scanDirectory, $"{zipFileName}.zip");
    }

    /// <summary>
    /// Works in two passes. The first counts file entries and adds up their declared uncompressed
    /// and compressed sizes, so that limits are checked before anything is written. The second pass
    /// writes the files, and every chunk read is passed to budget.Consume before it is written.
    /// </summary>
    private void ExtractZipFileToDirectory(ZipFile zipFile, string destinationDirectoryPath, string scanFilters, ExtractionBudget budget)
    {
        long size = 0;
        long compressedSize = 0;
        foreach (ZipEntry entry in zipFile)
        {
            if (entry.IsFile)
            {
                // Counts every file entry in the archive, including entries the filters will skip
                // later.
                budget.ExtractedFiles += 1;
                size += entry.Size;
                compressedSize += entry.CompressedSize;
            }
        }

        if (budget.ExtractedFiles > budget.MaxEntries)
        {
            throw new InvalidOperationException($"The archive contains too many files. Maximum allowed is {budget.MaxEntries}.");
        }

        if (size > budget.Remaining)
        {
            throw new InvalidOperationException($"The total size of the files in the archive exceeds the maximum allowed size of {budget.MaxAllowedSize} bytes.");
        }

        budget.EnsureRatioWithinLimit(size, compressedSize);

        var zipFileEvaluator = new ZipFileEvaluator(scanFilters);

        // Adds a trailing separator so the prefix check below can't match a sibling folder. For
        // example, with destination /work/a, the entry "../ab/x" resolves to /work/ab/x. That path
        // starts with "/work/a" but not with "/work/a/".
        var normalizedDestinationPath = _fileSystem.Path.GetFullPath(destinationDirectoryPath);

        if (!normalizedDestinationPath.EndsWith(_fileSystem.Path.DirectorySeparatorChar))
        {
            normalizedDestinationPath += _fileSystem.Path.DirectorySeparatorChar;
        }

        var buffer = ArrayPool<byte>.Shared.Rent(65536);
        try
        {
            foreach (ZipEntry entry in zipFile)
            {
                var extractedFilePath = _fileSystem.Path.GetFullPath(_fileSystem.Path.Combine(normalizedDestinationPath, entry.Name));

                // An entry is extracted if its name ends in .dormevia-results.json, or if the
                // filters don't exclude it. With no filters, IsZipFileToExclude returns false, so
                // every entry is extracted.
                if (zipFileEvaluator.IsZipFileProtected(entry.Name) || !zipFileEvaluator.IsZipFileToExclude(entry.Name))
                {
                    // Compared ordinally and ignoring case. An entry whose resolved path is
                    // outside the destination stops the whole extraction.
                    if (!extractedFilePath.StartsWith(normalizedDestinationPath, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new IOException("Extracting file outside of destination directory is not allowed.");
                    }

                    if (entry.IsDirectory)
                    {
                        // Directory entry names end in a separator, so GetDirectoryName gives the
                        // directory itself.
                        var dirPath = _fileSystem.Path.GetDirectoryName(extractedFilePath);
                        if (!_fileSystem.Directory.Exists(dirPath))
                        {
                            _fileSystem.Directory.CreateDirectory(dirPath);
                        }
                        continue;
                    }

                    var directoryPath = _fileSystem.Path.GetDirectoryName(extractedFilePath);
                    if (!_fileSystem.Directory.Exists(directoryPath))
                    {
                        _fileSystem.Directory.CreateDirectory(directoryPath);
                    }

                    // FileMode.Create overwrites, so a file from the binaries archive replaces a
                    // source file at the same path.
                    using var fileStream = _fileSystem.FileStream.New(extractedFilePath, FileMode.Create, FileAccess.Write);
                    using var inputStream = zipFile.GetInputStream(entry);

                    int bytesRead;
                    while ((bytesRead = inputStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        budget.Consume(bytesRead);
                        fileStream.Write(buffer, 0, bytesRead);
                    }
                }
            }
        }
        finally
        {
            ArrayPool<byte>.Shared.Return(buffer, clearArray: true);
        }
    }
}

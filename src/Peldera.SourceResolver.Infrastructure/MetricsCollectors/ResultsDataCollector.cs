/*
 * Writes count and status metrics about scan results, tagged with ProjectId, ScanId and TenantId
 * from scan arguments read once at construction. The manifest-file methods also tag ManifestFile
 * and PackageManager through BuildMetric. The status method first maps the resolver's status and
 * message onto a fixed status-plus-error pair and reduces the manifest path to a short file kind.
 */
using System.IO.Abstractions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.Logging.Metrics;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;

namespace Peldera.SourceResolver.Infrastructure.MetricsCollectors;

public sealed class ResultsDataCollector : IResultsDataCollector
{
    private readonly IExtendedLogger _logger;
    private readonly IFileSystem _fileSystem;
    private readonly IScanArguments _scanArguments;

    public ResultsDataCollector(IScanArgumentsProvider scanArgumentsProvider, IExtendedLogger logger, IFileSystem fileSystem)
    {
        _logger = logger;
        _fileSystem = fileSystem;
        _scanArguments = scanArgumentsProvider.GetScanArguments();
    }

    public void CollectSimpleCounter(string metricName, int value)
    {
        var metric = new ExtendedMetric(metricName)
        {
            Value = value,
            Type = MetricType.Counter,
            Dimensions = new Dictionary<string, string>
            {
                { "ProjectId", _scanArguments.ProjectId.ToString() },
                { "ScanId", _scanArguments.ScanId.ToString() },
                { "TenantId", _scanArguments.TenantId }
            }
        };
        _logger.WriteMetric(metric);
    }

    public void CollectCounterForManifestFile(string metricName, string manifestFile, int value, string packageManager)
    {
        var metric = BuildMetric(metricName, manifestFile, packageManager, value);
        _logger.WriteMetric(metric);
    }

    public void CollectResultStatusForManifestFile(string metricName, string manifestFile, string status, string message, string packageManager)
    {
        var (dependencyResolverStatus, error) = NormalizeResolutionResult(status, message);
        
        var metric = BuildMetric(metricName, manifestFile, packageManager);
        metric.Dimensions.Add("DependencyResolverStatus", dependencyResolverStatus);
        metric.Dimensions.Add("Error", error);
        metric.Dimensions.Add("PackageManagerFile", ExtractPackageManagerFile(manifestFile));

        _logger.WriteMetric(metric);
    }
    
    /// <summary>
    /// A non-negative value makes a counter. The default -1, used by the status metric, makes a
    /// simple metric that still carries -1 as its value, and a negative count passed in also ends
    /// up simple.
    /// </summary>
    private ExtendedMetric BuildMetric(string metricName, string manifestFile, string packageManager, int value = -1)
    {
        return new ExtendedMetric(metricName)
        {
            Value = value,
            Type = value >= 0 ? MetricType.Counter : MetricType.Simple,
            Dimensions = new Dictionary<string, string>
            {
                { "ProjectId", _scanArguments.ProjectId.ToString() },
                { "PackageManager", packageManager },
                { "ScanId", _scanArguments.ScanId.ToString() },
                { "TenantId", _scanArguments.TenantId },
                { "ManifestFile", manifestFile }
            }
        };
    }

    /// <summary>
    /// A null or empty status becomes FailedToResolve with a fixed error, and the four accepted
    /// statuses keep an empty error. FailedToResolve keeps the message, or Unknown when the message
    /// is null. Any other status is moved into the error and replaced by FailedToResolve, so status
    /// Timeout yields (FailedToResolve, Timeout).
    /// </summary>
    private static Tuple<string, string> NormalizeResolutionResult(string status, string message)
    {
        if (string.IsNullOrEmpty(status))
        {
            return new Tuple<string, string>("FailedToResolve", "DependencyResolutionResult is Null");
        }
        
        var error = string.Empty;
        switch (status)
        {
            case "FullResults":
            case "PartialResults":
            case "UserExcluded":
            case "ShouldNotBeResolved":
                break;
            case "FailedToResolve":
                error = message ?? "Unknown";
                break;
            default:
                error = status;
                status = "FailedToResolve";
                break;
        }
        
        return new Tuple<string, string>(status, error);
    }
    
    /// <summary>
    /// Project files all collapse to .csproj regardless of case, so every such manifest shares one
    /// value. Other paths have backslashes turned into the platform separator before the file name
    /// is taken, so src\app\package.json gives package.json on any platform. Any exception returns
    /// the path unchanged.
    /// </summary>
    private string ExtractPackageManagerFile(string packageManagerFile)
    {
        try
        {
            packageManagerFile = _fileSystem.Path.Combine(packageManagerFile);

            if (packageManagerFile.EndsWith(".csproj", StringComparison.InvariantCultureIgnoreCase))
            {
                return ".csproj";
            }

            return _fileSystem.Path.GetFileName(packageManagerFile.Replace('\\', _fileSystem.Path.DirectorySeparatorChar));
        }
        catch
        {
            return packageManagerFile;
        }
    }
}

using Peldera.SourceResolver.Infrastructure.ScanConfiguration;

namespace Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;

/// <summary>
/// Resolve configuration
/// </summary>
public interface IResolutionConfiguration
{
   /// <summary>
   /// The project files pattern that supported by Resolution.
   /// </summary>
   ScanFilePattern SupportedFilePatterns { get; }
}

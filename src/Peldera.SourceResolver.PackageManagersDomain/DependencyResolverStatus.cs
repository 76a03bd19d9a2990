namespace Peldera.SourceResolver.PackageManagersDomain;

/// <summary>
/// Outcome of the resolution of one package-manager file.
/// </summary>
public enum DependencyResolverStatus
{
    Success,
    Succeed,
    Resolved,
    FullyResolved,
    FullyResolvedWithPrivate,
    NonParsable,
    ExternalCLINotPresent,
    NativeToolNotInstalled,
    PackageManagerFailed,
    PrivateArtifactoryDetected,
    DependencyResolverMissing,
    ErrorOccurredDuringExecution,
    ErrorOccurredDuringParsing,
    FailedToResolve
}

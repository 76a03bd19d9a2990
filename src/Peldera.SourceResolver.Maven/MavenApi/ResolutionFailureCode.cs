namespace Peldera.SourceResolver.Maven.MavenApi;

/// <summary>
/// Known Maven dependency resolver session problem error codes.
/// </summary>
enum ResolutionFailureCode
{
    TransferCorrupted = 0,
    TransferFailed = 1,
    ArtifactDescriptionInvalid = 2,
    ArtifactDescriptionMissing = 3,
    RepositoryNotAccessible = 4,
    UnknownError = 100
}

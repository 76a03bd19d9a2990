namespace Peldera.SourceResolver.PackageManagersDomain.Models.ScanResults;

/// <summary>
/// A dependency resolved from one package-manager file. Id is "name@version"; Parents and Children
/// hold the ids of the dependencies of the same file that name it and that it names.
/// </summary>
public sealed class DependencyDto
{
    public string Id { get; set; }
    public string Name { get; set; }
    public string Version { get; set; }
    public string ManifestFilePath { get; set; }
    public string ResolvingModuleType { get; set; }
    public bool IsDirect { get; set; }
    public bool IsDevelopment { get; set; }
    public bool IsPrivate { get; set; }
    public bool IsProvidedDependency { get; set; }
    public string GroupId { get; set; }
    public string ArtifactId { get; set; }
    public string ResolvedUrl { get; set; }
    public List<string> Parents { get; set; } = [];
    public List<string> Children { get; set; } = [];
}

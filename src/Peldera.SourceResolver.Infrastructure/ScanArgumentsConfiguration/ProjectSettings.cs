namespace Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;

public sealed class ProjectSettings
{
    public string ObfuscatePackagesPattern { get; set; }

    public static ProjectSettings Empty() => new();
}

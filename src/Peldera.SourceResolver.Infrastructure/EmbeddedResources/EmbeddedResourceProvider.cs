namespace Peldera.SourceResolver.Infrastructure.EmbeddedResources;

/// <summary>Reads a resource embedded in the assembly of T, by the end of its manifest name.</summary>
public sealed class EmbeddedResourceProvider : IEmbeddedResourceProvider
{
    public Stream GetResourceStream<T>(string resourceName)
    {
        var assembly = typeof(T).Assembly;
        var name = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(resourceName, StringComparison.Ordinal));
        return name == null ? null : assembly.GetManifestResourceStream(name);
    }
}

/*
 * Returns a stream for a named resource, which also takes a type argument.
 */
namespace Peldera.SourceResolver.Infrastructure.EmbeddedResources;

public interface IEmbeddedResourceProvider
{
    Stream GetResourceStream<T>(string resourceName);
}

/*
 * Wraps a value in an already completed task without starting any asynchronous work.
 */
namespace Peldera.SourceResolver.Infrastructure.Utils
{
    public static class GenericExtensions
    {
        public static Task<T> ToTask<T>(this T source)
        {
            return Task.FromResult(source);
        }
    }
}

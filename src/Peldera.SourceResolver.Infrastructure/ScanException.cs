/*
 * Abstract base for scan failures; subclasses must pass both a message and the causing exception.
 */
namespace Peldera.SourceResolver.Infrastructure
{
    /// <summary>
    /// Base exception for source-resolution scan failures.
    /// </summary>
    public abstract class ScanException : Exception
    {
        protected ScanException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}

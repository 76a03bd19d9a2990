/*
 * Wraps an inner exception with a message and adds no members of its own.
 */
namespace Peldera.SourceResolver.ScanResults.Exceptions;

public sealed class ObfuscationException(string message, Exception innerException) : Exception(message, innerException);

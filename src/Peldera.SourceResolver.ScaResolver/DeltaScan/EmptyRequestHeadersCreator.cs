/*
 * Implements IRequestHeadersCreator without adding any headers: each call returns a fresh empty
 * dictionary, so one caller's changes never reach another, and the basic-authentication header is
 * a pair of empty strings.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using Peldera.MicroserviceCommunication;

namespace Peldera.SourceResolver.ScaResolver.DeltaScan;

[ExcludeFromCodeCoverage]
public sealed class EmptyRequestHeadersCreator : IRequestHeadersCreator
{
    public Dictionary<string, string> CreateAllHeaders()
    {
        return new Dictionary<string, string>();
    }

    public Dictionary<string, string> CreateCorrelationHeaders()
    {
        return new Dictionary<string, string>();
    }

    public KeyValuePair<string, string> CreateBasicAuthenticationHeader()
    {
        return new KeyValuePair<string, string>(string.Empty, string.Empty);
    }
}

/*
 * Exception for the native Maven resolver path; NativeMavenApiService wraps its errors in it and
 * the request handler catches it.
 */
using System;

namespace Peldera.SourceResolver.Maven.MavenApi
{
    [Serializable]
    public class MavenApiException : Exception
    {
        public MavenApiException()
        {
        }

        public MavenApiException(string message) : base(message)
        {
        }

        public MavenApiException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}

/*
 * Resolves a string as an environment variable name, falling back to the string itself when no
 * such variable is defined.
 */
using Peldera.Infra;
using System;


namespace ScaResolver.Utils
{
    public static class EnvironmentVariableExtension
    {
        public static string EnvironmentVariableOrValue(this string envVar)
        {
            if (envVar.IsNullOrEmpty())
            {
                return envVar;
            }

            return Environment.GetEnvironmentVariable(envVar) ?? envVar;
        }
    }
}

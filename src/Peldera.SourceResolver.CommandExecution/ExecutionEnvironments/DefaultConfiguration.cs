/*
 * Fallback environment whose empty resource strings make the base getters return their defaults of
 * 200Mi, 3Gi and 200m.
 */
using System.Diagnostics.CodeAnalysis;

namespace Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;

[ExcludeFromCodeCoverage]
internal sealed class DefaultConfiguration(string env, string key, string value = null)
    : ExecutionEnvironment(env, key, value)
{
    protected override string MemoryRequest => "";
    protected override string MemoryLimit => "";
    protected override string CpuRequest => "";
}

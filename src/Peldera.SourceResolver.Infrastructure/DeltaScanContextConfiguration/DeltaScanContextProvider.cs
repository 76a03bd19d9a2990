/*
 * Keeps the current delta-scan context in an AsyncLocal, so each async flow sees what it or its
 * callers set. Get returns null until Set is called, or until Initialize stores a context holding
 * an empty DeltaScanInfo.
 */
using Peldera.SourceResolver.Infrastructure.DeltaScan;

namespace Peldera.SourceResolver.Infrastructure.DeltaScanContextConfiguration;

public sealed class DeltaScanContextProvider : IDeltaScanContextProvider
{
    private readonly AsyncLocal<IDeltaScanContext> _deltaScanContext = new();

    public IDeltaScanContext GetDeltaScanContext() => _deltaScanContext.Value;

    public void SetDeltaScanContext(IDeltaScanContext deltaScanContext) => _deltaScanContext.Value = deltaScanContext;

    public void InitializeDeltaScanContext() => _deltaScanContext.Value = new DeltaScanContext();

    private sealed class DeltaScanContext : IDeltaScanContext
    {
        public DeltaScanInfo DeltaScanInfo { get; set; } = new();
    }
}

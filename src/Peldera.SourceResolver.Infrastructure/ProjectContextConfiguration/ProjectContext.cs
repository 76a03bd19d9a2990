/*
 * Holds per-scan project state, including paths, scan arguments and private dependency info. It
 * also keeps a thread-safe store of named values that callers create lazily and read back with a
 * type check. Disposing the context empties that store once and disposes each value that is
 * IDisposable.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanMetadata;

namespace Peldera.SourceResolver.Infrastructure.ProjectContextConfiguration;

public sealed class ProjectContext : IProjectContext, IScanContext, IDisposable
{
    /// <summary>
    /// The flag is 0 while the context is live and 1 once it is disposed. It is set atomically so
    /// that concurrent Dispose calls run the cleanup only once.
    /// </summary>
    private int _isDisposedWhenNotZero;
    public string ProjectPath { get; }
    public string TemporaryFilesPath { get; }
    public IScanArguments ScanArguments { get; }

    public IPrivateDependencyInfo PrivateDependencyInfo { get; }
    
    private readonly ConcurrentDictionary<string, object> _contextValues = new();

    public ProjectContext(
        string rootProjectPath,
        string temporaryFilesPath,
        IScanArguments scanArguments,
        IPrivateDependencyInfo privateDependencyInfo)
    {
        ProjectPath = rootProjectPath;
        ScanArguments = scanArguments;
        TemporaryFilesPath = temporaryFilesPath;
        PrivateDependencyInfo = privateDependencyInfo;
    }
    
    /// <summary>
    /// When threads race on a new key, ConcurrentDictionary may run valueFactory more than once,
    /// but it keeps only one result.
    /// </summary>
    public T GetOrAddContextValue<T>(string key, Func<T> valueFactory)
        => TryConvert<T>(key, _contextValues.GetOrAdd(key, _ => valueFactory()));

    public T AddOrUpdateContextValue<T>(string key, Func<T> valueFactory, Func<T, T> updateFactory)
        => TryConvert<T>(key, _contextValues.AddOrUpdate(key, _ => valueFactory(), (keyParam, current) => updateFactory(TryConvert<T>(keyParam, current))));

    /// <summary>
    /// Throws InvalidCastException when the stored value has another type, for example a key stored
    /// as an int and then read as a string.
    /// </summary>
    private static T TryConvert<T>(string key, object contextValue)
    {
        if (contextValue is T typedValue)
        {
            return typedValue;
        }

        throw new InvalidCastException($"Context value {contextValue} matching the {key} key cannot be converted into {typeof(T)} type");
    }

    public void Deconstruct(out string projectPath, out IScanArguments scanArguments)
    {
        projectPath = ProjectPath;
        scanArguments = ScanArguments;   
    }

    public void Dispose()
    {
        if (Interlocked.CompareExchange(ref _isDisposedWhenNotZero, 1, 0) != 0)
        {
            return;
        }

        // The keys are copied first, and each value is removed before it is disposed. A value is
        // therefore disposed only by the call that removed it.
        foreach (var key in _contextValues.Keys.ToList())
        {
            if (!_contextValues.TryRemove(key, out var contextValue))
            {
                continue;
            }

            if (contextValue is IDisposable disposable)
            {
                disposable.Dispose();
            }
        }
    }
}

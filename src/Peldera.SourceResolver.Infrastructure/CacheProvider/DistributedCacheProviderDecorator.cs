/*
 * Puts an optional distributed cache behind the same IDistributedCacheProvider contract. Each
 * method passes its call to the wrapped provider when there is one. Otherwise it returns an
 * already completed task with a neutral result: default(T) for reads, false for writes and
 * removals, and 0 for prefix removal. Callers can therefore use the cache the same way whether or
 * not a real provider was supplied.
 */
using Peldera.Distributed.Cache;

namespace Peldera.SourceResolver.Infrastructure.CacheProvider;

public sealed class DistributedCacheProviderDecorator : IDistributedCacheProvider
{
    /// <summary>
    /// Null means caching is switched off. Every method checks this field, and nothing reassigns it
    /// after construction.
    /// </summary>
    private readonly IDistributedCacheProvider? _cacheProvider;

    /// <summary>
    /// Chains to the main constructor with null, which gives a cache that never stores anything.
    /// </summary>
    public DistributedCacheProviderDecorator() : this(null) { }

    public DistributedCacheProviderDecorator(IDistributedCacheProvider? cacheProvider)
    {
        _cacheProvider = cacheProvider;
    }

    public Task<T?> GetValue<T>(string key, TimeSpan? keyExpirationTime = null)
    {
        // With no provider, every read is a miss. For a value type this is its default, so a
        // lookup for an int returns 0, which looks the same as a stored 0.
        return _cacheProvider is not null ? _cacheProvider.GetValue<T>(key, keyExpirationTime) : Task.FromResult(default(T));
    }

    public Task<bool> PutValue<T>(string key, T value, TimeSpan keyExpirationTime)
    {
        return _cacheProvider is not null ? _cacheProvider.PutValue(key, value, keyExpirationTime) : Task.FromResult(false);
    }

    public Task<bool> RemoveKey(string key)
    {
        return _cacheProvider is not null ? _cacheProvider.RemoveKey(key) : Task.FromResult(false);
    }

    public Task<bool> SetNxValue<T>(string key, T value, TimeSpan keyExpirationTime)
    {
        return _cacheProvider is not null ? _cacheProvider.SetNxValue(key, value, keyExpirationTime) : Task.FromResult(false);
    }

    public Task<long> RemoveByPrefix(string keyPrefix)
    {
        // Without a provider nothing is removed, so the count of removed keys is 0.
        return _cacheProvider is not null ? _cacheProvider.RemoveByPrefix(keyPrefix) : Task.FromResult(0L);
    }

    public Task<bool> PutGroupValue<T>(string groupKey, string field, T value, TimeSpan keyExpirationTime)
    {
        return _cacheProvider is not null ? _cacheProvider.PutGroupValue(groupKey, field, value, keyExpirationTime) : Task.FromResult(false);
    }

    public Task<T?> GetGroupValue<T>(string groupKey, string field, TimeSpan? keyExpirationTime = null)
    {
        return _cacheProvider is not null ? _cacheProvider.GetGroupValue<T>(groupKey, field, keyExpirationTime) : Task.FromResult(default(T));
    }

    public Task<bool> RemoveGroup(string groupKey)
    {
        return _cacheProvider is not null ? _cacheProvider.RemoveGroup(groupKey) : Task.FromResult(false);
    }

    public Task<bool> RemoveGroupField(string groupKey, string field)
    {
        return _cacheProvider is not null ? _cacheProvider.RemoveGroupField(groupKey, field) : Task.FromResult(false);
    }
}

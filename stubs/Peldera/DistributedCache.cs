/*
 * Stand-in for the maker's Peldera.Distributed.Cache library (a distributed cache service that cannot run here):
 * the provider interface its callers use.
 */
namespace Peldera.Distributed.Cache;

public interface IDistributedCacheProvider
{
    Task<T?> GetValue<T>(string key, TimeSpan? keyExpirationTime = null);
    Task<bool> PutValue<T>(string key, T value, TimeSpan keyExpirationTime);
    Task<bool> RemoveKey(string key);
    Task<bool> SetNxValue<T>(string key, T value, TimeSpan keyExpirationTime);
    Task<long> RemoveByPrefix(string keyPrefix);
    Task<bool> PutGroupValue<T>(string groupKey, string field, T value, TimeSpan keyExpirationTime);
    Task<T?> GetGroupValue<T>(string groupKey, string field, TimeSpan? keyExpirationTime = null);
    Task<bool> RemoveGroup(string groupKey);
    Task<bool> RemoveGroupField(string groupKey, string field);
}

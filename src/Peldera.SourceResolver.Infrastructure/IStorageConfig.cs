/*
 * Storage settings with defaults for when they are unset: cloud storage off, URLs valid for 240
 * minutes, and command output storage off. Only the last has a setter.
 */
using Peldera.Infra;

namespace Peldera.SourceResolver.Infrastructure;

public interface IStorageConfig
{
    [ConfigurationOptions(AllowDefault = true, DefaultValue = false)]
    bool UseCloudStorage { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = 240)]
    int UrlValidityPeriodInMinutes { get; }
    
    [ConfigurationOptions(AllowDefault = true, DefaultValue = false)]
    bool EnableCommandOutputStorage { get; set; }
}

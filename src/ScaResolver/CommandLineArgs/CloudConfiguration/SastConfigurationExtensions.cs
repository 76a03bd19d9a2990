using ScaResolver.Configuration;
using ScaResolver.Utils;

namespace ScaResolver.CommandLineArgs.CloudConfiguration;

/// <summary>
/// Flags of the SAST correlation
/// </summary>
public interface ISastConfigurationFlags
{
    string SastServer { get; }
}

/// <summary>
/// Extensions to ISastConfigurationFlags implying it can handle the SAST configurations
/// </summary>
public static class SastConfigurationExtensions
{
    public static void HandleSastConfiguration(this ISastConfigurationFlags flags,
        ScaResolverConfiguration configurationsToBePopulated, IScaResolverConfiguration configurationFile)
    {
        configurationsToBePopulated.SastServer = flags.SastServer.Or(configurationFile.SastServer, null);
    }
}

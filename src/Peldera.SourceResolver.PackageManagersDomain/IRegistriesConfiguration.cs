/*
 * Contract for fetching the registry configurations of a project, or a single configuration by its
 * id.
 */
namespace Peldera.SourceResolver.PackageManagersDomain;

public interface IRegistriesConfiguration
{
    Task<RegistriesConfiguration.ListOfConfigurationModels> GetConfigurationsForProject_Grpc(string projectId);
    Task<RegistriesConfiguration.ConfigurationModel> GetConfiguration_Grpc(string configurationId);
}

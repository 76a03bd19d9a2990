/*
 * Builds contexts for a scan: a user context from the scan arguments, and, asynchronously, a
 * project context from the project root, a temporary files folder, the scan arguments and private
 * dependency information.
 */
using Peldera.SourceResolver.Infrastructure.ProjectContextConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanMetadata;
using Peldera.SourceResolver.Infrastructure.UserContextConfiguration;

namespace Peldera.SourceResolver.Infrastructure;

public interface ISourceResolverContextProvider
{
    IUserContext GetUserContext(IScanArguments scanArguments);
    Task<IProjectContext> CreateProjectContext(string projectRootPath, string temporaryFilesPath, ScanArguments scanArguments, IPrivateDependencyInfo privateDependencyInfo);
}

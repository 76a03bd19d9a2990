/*
 * Builds user and project contexts from scan arguments. GetUserContext creates a new
 * DefaultUserContext on each call from the arguments and the operating-system provider and file
 * system injected at construction. CreateProjectContext builds a ProjectContext from the given
 * paths, arguments and private-dependency info, and returns it as an already-completed task.
 */
using System.IO.Abstractions;
using System.Threading.Tasks;

using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.OperatingSystem;
using Peldera.SourceResolver.Infrastructure.ProjectContextConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanMetadata;
using Peldera.SourceResolver.Infrastructure.UserContextConfiguration;

namespace Peldera.SourceResolver.ScaResolver;

internal sealed class ScaResolverContextProvider : ISourceResolverContextProvider
{
    private readonly IOperatingSystemProvider _operatingSystemProvider;

    private readonly IFileSystem _fileSystem;

    public ScaResolverContextProvider(IOperatingSystemProvider operatingSystemProvider, IFileSystem fileSystem)
    {
        _operatingSystemProvider = operatingSystemProvider;
        _fileSystem = fileSystem;
    }

    public IUserContext GetUserContext(IScanArguments scanArguments)
    {
        return new DefaultUserContext(scanArguments, _operatingSystemProvider, _fileSystem);
    }

    public Task<IProjectContext> CreateProjectContext(
        string projectRootPath,
        string temporaryFilesPath,
        ScanArguments scanArguments,
        IPrivateDependencyInfo privateDependencyInfo)
    {
        // The explicit type argument makes this a Task<IProjectContext>, which matches the
        // interface, rather than a Task<ProjectContext>.
        return Task.FromResult<IProjectContext>(new ProjectContext(projectRootPath, temporaryFilesPath, scanArguments, privateDependencyInfo));
    }
}

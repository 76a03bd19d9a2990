/*
 * Resolves a Maven project's dependencies by running the external maven-resolver tool and loading
 * its JSON result into the shared dependency resolution service. TryResolvePartialResults first
 * checks that the tool is installed. It then gets a local repository folder and a random output
 * file under the base directory, and runs the generated command there. The output file is
 * deserialized, and AggregateResolvedDependencies walks its node tree. The final status is
 * Resolved, or ErrorOccurredDuringParsing if any visited node reported an inaccessible repository.
 */
using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Linq;
using System.Threading.Tasks;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.FileSystem;
using Peldera.SourceResolver.Infrastructure.OperatingSystem;
using Peldera.SourceResolver.Infrastructure.UserContextConfiguration;
using Peldera.SourceResolver.Infrastructure.Utils;
using Peldera.SourceResolver.Maven.CommandExecutor;
using Peldera.SourceResolver.Maven.CommandGenerator;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder.Builder;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder.PrivatePackage;
using Newtonsoft.Json;

namespace Peldera.SourceResolver.Maven.MavenApi
{
    internal sealed class NativeMavenApiService : INativeMavenApiService
    {
        private readonly IOperatingSystemProvider _operatingSystemProvider;
        private readonly IMavenCommandGenerator _mavenCommandGenerator;
        private readonly IMavenCommandExecutor _mavenCommandExecutor;
        private readonly IFileSystem _fileSystem;
        private readonly IUserContext _userContext;
        private readonly IExtendedLogger _logger;

        public NativeMavenApiService(IOperatingSystemProvider operatingSystemProvider,
            IMavenCommandGenerator mavenCommandGenerator,
            IMavenCommandExecutor mavenCommandExecutor,
            IUserContextProvider userContextProvider,
            IFileSystem fileSystem,
            IExtendedLogger logger)
        {
            // The user context is fetched once here and reused for every output file name this
            // instance creates.
            _userContext = userContextProvider.GetUserContext();
            _operatingSystemProvider = operatingSystemProvider;
            _mavenCommandGenerator = mavenCommandGenerator;
            _mavenCommandExecutor = mavenCommandExecutor;
            _fileSystem = fileSystem;
            _logger = logger;
        }

        public async Task TryResolvePartialResults(
            IDependencyResolutionService dependencyResolutionService,
            string baseDirectory,
            string manifestRelativePath,
            bool ignorePrivateRepos = false,
            ResolvingModuleType resolvingModuleType = ResolvingModuleType.Application)
        {
            // When the tool is missing, only the status is set; nothing is thrown and no
            // dependencies are added.
            if (!await _mavenCommandExecutor.IsNativeMavenApiInstalled())
            {
                dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.NativeToolNotInstalled);
                return;
            }

            // This runs before the try, so a failure here is not wrapped in MavenApiException and
            // skips the finally cleanup.
            var localRepositoryFolder = MavenResolution.GetLocalRepository(baseDirectory, _logger, _fileSystem, _operatingSystemProvider);
            var outputFile = _fileSystem.Path.Combine(baseDirectory, _userContext.GetRandomFileName());
            // The output file is deleted only when this wrapper is disposed in finally, so it is
            // removed even when the tool fails or the JSON cannot be read.
            var disposableOutputFile = new Disposable(() => _fileSystem.DeleteFile(outputFile, _logger), _logger);
            try
            {
                var command = _mavenCommandGenerator.BuildResolveDependenciesNativeApiArgs(manifestRelativePath, localRepositoryFolder.Path,
                    outputFile, ignorePrivateRepos);

                var result = await _mavenCommandExecutor.InvokeCliService(baseDirectory, command);
                if (result.ExitCode != 0)
                {
                    _logger.Debug($"Maven dependency resolution step has failed with exit code {result.ExitCode}");
                    // This exception is caught just below and wrapped again, so callers see the
                    // generic message, with this one, including result.Error, as its inner
                    // exception.
                    throw new MavenApiException("Could not resolve dependencies of project at " + manifestRelativePath + ": " + result.Error);
                }

                var response = ReadResolvedDependencies(outputFile);
                // The tree is added to the service before the status is set, so a repository error
                // does not remove the dependencies already added.
                var hasRepositoryNotAvailableError = AggregateResolvedDependencies(dependencyResolutionService, response.HierarchicalDependencies, resolvingModuleType);
                var resolverStatus = hasRepositoryNotAvailableError
                    ? DependencyResolverStatus.ErrorOccurredDuringParsing
                    : DependencyResolverStatus.Resolved;

                dependencyResolutionService.SetDependencyResolverStatus(resolverStatus);
            }
            catch (Exception ex)
            {
                throw new MavenApiException("Failed to resolve maven dependencies due to an unexpected error", ex);
            }
            finally
            {
                localRepositoryFolder.Dispose();
                disposableOutputFile.Dispose();
            }
        }

        /// <summary>
        /// Recursive walk. The top-level call passes no parent and isDirect true; each nested call
        /// passes the dependency just created as parent, with isDirect false. Returns true if any
        /// node in this list or in any descendant list had a repository-not-accessible failure.
        /// </summary>
        private bool AggregateResolvedDependencies(IDependencyResolutionService dependencyResolutionService,
            IEnumerable<HierarchicalMavenDependencyNode> nodes, ResolvingModuleType resolvingModuleType, 
            ResolvedDependency parent = null, List<ResolvedDependency> dependencies = null, bool isDirect = true)
        {
            if (dependencies == null)
            {
                dependencies = new List<ResolvedDependency>();
            }

            var hasRepositoryNotAvailableError = false;

            foreach (var node in nodes)
            {
                // Checked before the skip below, so a failed root node still counts toward the
                // error flag.
                hasRepositoryNotAvailableError |= IsRepositoryNotAvailableError(node);
                // Development and provided flags are inherited: once a parent has one, every
                // descendant has it too, whatever its own scope. For example, a root marked
                // development by its scope makes its whole subtree development.
                var isDev = parent?.IsDevelopment == true || node.Scope.IsDevelopmentScope();
                var isProvidedDependency = parent?.IsProvidedDependency == true || node.Scope.IsProvidedScope();
                var resolvedDependency = ResolvedDependencyCreatorV2.CreateMaven(Guid.NewGuid(), node.GroupId, node.ArtifactId, node.Version, isDirect, isDev, false, resolvingModuleType, isProvidedDependency);

                // Only root nodes with failures are skipped, and their whole subtree with them;
                // nested nodes with failures are still added.
                if (parent == null && node.Failures?.Count > 0)
                {
                    AddPotentialPrivatePackage(dependencyResolutionService, isDev, resolvedDependency.Id);
                    _logger.Warning($"Skipping the node {node} due to errors: {string.Join(',', node.Failures.Select(f => $"[{f.Reason}:{f.Details}]"))}");
                    continue;
                }

                // Each node gets a new Guid from the call above, even when its coordinates also
                // appear elsewhere in the tree.
                dependencyResolutionService.AddDependency(resolvedDependency);

                // A parent link is recorded only when the parent is a ResolvedDependencyV2;
                // top-level nodes have no parent and get no link.
                if (parent is ResolvedDependencyV2 parentDependency)
                {
                    dependencyResolutionService.AddChildDependency(parentDependency, resolvedDependency);
                }

                if (node.NestedDependencies != null)
                {
                    hasRepositoryNotAvailableError |= AggregateResolvedDependencies(dependencyResolutionService, node.NestedDependencies,
                        resolvingModuleType, resolvedDependency, dependencies, false);
                }
            }

            return hasRepositoryNotAvailableError;
        }

        /// <summary>
        /// Puts the package in the first list when it is not development and in the second when it
        /// is, passing null for the other.
        /// </summary>
        private void AddPotentialPrivatePackage(IDependencyResolutionService dependencyResolutionService, bool isDev, Package package)
        {
            // When a dependency could not be resolved, it might be because of a private package issue.
            if (isDev)
            {
                dependencyResolutionService.AddPotentialPrivatePackage(null, new List<Package> { package});
            }
            else
            {
                dependencyResolutionService.AddPotentialPrivatePackage(new List<Package> { package }, null);
            }
        }

        private static bool IsRepositoryNotAvailableError(MavenDependencyNode node)
        {
            // Null Failures counts as no error.
            return node.Failures?.FirstOrDefault(f => f.Code == ResolutionFailureCode.RepositoryNotAccessible) != null;
        }

        private MavenDependenciesTree ReadResolvedDependencies(string filePath)
        {
            // A read failure or JSON mismatch is rethrown as MavenApiException, which
            // TryResolvePartialResults then wraps once more; on success the whole tool output is
            // logged at debug level.
            try
            {
                var nativeToolResponse = _fileSystem.ReadFile(filePath, _logger);
                _logger.Debug($"Response data from maven resolver library: {nativeToolResponse}");
                return JsonConvert.DeserializeObject<MavenDependenciesTree>(nativeToolResponse);
            }
            catch (Exception ex)
            {
                throw new MavenApiException($"Could not read the resolved dependencies from {filePath}: {ex}", ex);
            }
        }
    }
}

/*
 * Prepares the shared state a scan runs against. SetupScan loads the tenant's feature flags,
 * merges them into the scan arguments and publishes the arguments. InitializeContexts builds a
 * user context and a project context; where temporary files go depends on whether the
 * configuration is cloud. Building the contexts does not store them, so SetupScanContexts has to
 * publish the returned pair, and CleanScanContexts resets both afterwards.
 */
using System.Threading.Tasks;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.FeatureFlags;
using Peldera.SourceResolver.Infrastructure.ProjectContextConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanMetadata;
using Peldera.SourceResolver.Infrastructure.UserContextConfiguration;
using Peldera.SourceResolver.Interfaces;
using Peldera.SourceResolver.Interfaces.TempFolderManagement;
using System.IO.Abstractions;

namespace Peldera.SourceResolver
{
    public sealed class ScanSettingsBuilder : IScanSettingsBuilder
    {
        private readonly ISourceResolverContextProvider _sourceResolverContextProvider;
        private readonly IProjectContextProvider _projectContextProvider;
        private readonly IScanArgumentsProvider _scanArgumentsProvider;
        private readonly IFeatureFlagsProvider _featureFlagsProvider;
        private readonly ISourceResolverConfiguration _configuration;
        private readonly IUserContextProvider _userContextProvider;
        private readonly ITempFolderCreator _tempFolderCreator;
        private readonly IFileSystem _fileSystem;

        public ScanSettingsBuilder(ISourceResolverContextProvider sourceResolverContextProvider,
            IProjectContextProvider projectContextProvider,
            IScanArgumentsProvider scanArgumentsProvider,
            IFeatureFlagsProvider featureFlagsProvider,
            ISourceResolverConfiguration configuration,
            IUserContextProvider userContextProvider,
            ITempFolderCreator tempFolderCreator,
            IFileSystem fileSystem)
        {
            _sourceResolverContextProvider = sourceResolverContextProvider;
            _projectContextProvider = projectContextProvider;
            _scanArgumentsProvider = scanArgumentsProvider;
            _featureFlagsProvider = featureFlagsProvider;
            _userContextProvider = userContextProvider;
            _tempFolderCreator = tempFolderCreator;
            _configuration = configuration;
            _fileSystem = fileSystem;
        }

        public void SetupScan(IScanArguments scanArguments)
        {
            // Flags are loaded for the tenant first, so the GetFeatureFlags call below reads that
            // tenant's values.
            _featureFlagsProvider.SetFeatureFlags(scanArguments.TenantId);

            var featureFlags = _featureFlagsProvider.GetFeatureFlags();

            // A flag can switch quick analysis on but never off: true from either the arguments or
            // the tenant flag gives true.
            scanArguments.UseQuickAnalysis = scanArguments.UseQuickAnalysis || featureFlags.UseQuickAnalysis;
            // Uv resolution needs the argument set, and also the tenant flag when partial results
            // are requested. For example, UseUvResolution true, ShouldResolvePartialResults true
            // and UvResolverEnabled false gives false; with ShouldResolvePartialResults false it
            // stays true.
            scanArguments.UseUvResolution =
                scanArguments.UseUvResolution
                && (featureFlags.UvResolverEnabled || !scanArguments.ShouldResolvePartialResults);

            // The arguments are stored only after both overrides, so readers of the provider see
            // the merged values.
            _scanArgumentsProvider.SetScanArguments(scanArguments);
        }

        public void SetupScanContexts(IProjectContext projectContext, IUserContext userContext)
        {
            _projectContextProvider.SetProjectContext(projectContext);
            _userContextProvider.SetUserContext(userContext);
        }

        public void CleanScanContexts()
        {
            // Resets both contexts, user first, the reverse of the order SetupScanContexts sets
            // them in.
            _userContextProvider.ResetUserContext();
            _projectContextProvider.ResetProjectContext();
        }

        /// <summary>
        /// Returns the contexts without publishing them; the caller passes this pair to
        /// SetupScanContexts.
        /// </summary>
        public async Task<(IUserContext userContext, IProjectContext projectContext)> InitializeContexts(ScanArguments scanArguments,
            IPrivateDependencyInfo privateDependencyInfo, string projectPath)
        {
            var userContext = GetUserContext(scanArguments);

            // Cloud runs use the system temp path directly, while other runs get a folder created
            // for this scan.
            var projectContext = _configuration.IsCloud
                ? await GetCloudProjectContext(scanArguments, privateDependencyInfo, projectPath)
                    : await GetScaResolverProjectContext(scanArguments, privateDependencyInfo, projectPath);

            return (userContext, projectContext);
        }

        private IUserContext GetUserContext(IScanArguments scanArguments)
        {
            return _sourceResolverContextProvider.GetUserContext(scanArguments);
        }

        private async Task<IProjectContext> GetProjectContext(string projectPath,
            string temporaryFilesPath,
            ScanArguments scanArguments,
            IPrivateDependencyInfo privateDependencyInfo)
        {
            return await _sourceResolverContextProvider.CreateProjectContext(projectPath,
                temporaryFilesPath, scanArguments, privateDependencyInfo);
        }

        private async Task<IProjectContext> GetCloudProjectContext(ScanArguments scanArguments,
            IPrivateDependencyInfo privateDependencyInfo, string projectPath)
        {
            var tempFolderPath = _fileSystem.Path.GetTempPath();
            return await GetProjectContext(projectPath, tempFolderPath, scanArguments, privateDependencyInfo);
        }

        private async Task<IProjectContext> GetScaResolverProjectContext(ScanArguments scanArguments,
            IPrivateDependencyInfo privateDependencyInfo, string projectPath)
        {
            // The folder is created from the scan arguments and project path before the context,
            // because the context is built around its path.
            var tempFolder = _tempFolderCreator.CreateFolderForTemporaryFiles(scanArguments, projectPath);

            var projectContext = await GetProjectContext(projectPath,
                tempFolder.Path, scanArguments, privateDependencyInfo);

            // Both delegates return the folder just created, so whether the key is added or
            // updated it maps to this scan's folder object. Code reading DELETE_TEMPORARY_FOLDER
            // can then reach that folder; the cloud path sets no such entry.
            projectContext.AddOrUpdateContextValue("DELETE_TEMPORARY_FOLDER", () => tempFolder, _ => tempFolder);

            return projectContext;
        }
    }
}

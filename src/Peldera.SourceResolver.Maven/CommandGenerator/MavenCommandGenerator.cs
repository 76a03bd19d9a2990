/*
 * Builds command lines that write a Maven dependency tree to a text file, plus commands for the
 * native maven-resolver tool's dependency and repository queries. Every path placed in a command
 * first goes through PathUtil.SanitizeFilePath with the injected operating-system provider. The
 * dependency-tree format depends on the configuration's cloud flag and the caller's test-compile
 * request.
 */
using Peldera.SourceResolver.Infrastructure.OperatingSystem;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain;
using System;

namespace Peldera.SourceResolver.Maven.CommandGenerator
{
    internal sealed class MavenCommandGenerator : IMavenCommandGenerator
    {
        /// <summary>
        /// Pins the dependency plugin version and has only three placeholders, so a module path
        /// passed to BuildArgs has no effect in cloud mode.
        /// </summary>
        private const string MavenDependencyTreeCommandFormatCloud = "mvn dependency:3.6.1:tree {0} -Dverbose -DoutputType=text -DoutputFile={1} {2}";
        private const string MavenDependencyTreeCommandFormatOnPrem = "mvn dependency:tree {0} -Dverbose -DoutputType=text -DoutputFile={1} {2}";
        /// <summary>
        /// The only format with a fourth placeholder, for module selection, and the only one
        /// without -Dverbose.
        /// </summary>
        private const string MavenDependencyTreeCommandWithCompileOnPrem = "mvn test-compile dependency:tree {0} -DoutputType=text -DoutputFile={1} {2} {3}";

        private readonly IOperatingSystemProvider _operatingSystemProvider;
        private readonly ISourceResolverConfiguration _configuration;

        public MavenCommandGenerator(IOperatingSystemProvider operatingSystemProvider, ISourceResolverConfiguration configuration)
        {
            _operatingSystemProvider = operatingSystemProvider;
            _configuration = configuration;
        }

        public string BuildArgs(string configFilePath, string additionalArguments, bool useTestCompile = false, string modulePath = null)
        {
            // Cloud takes precedence: with IsCloud true the test-compile format is never chosen.
            // string.Format ignores surplus arguments, so modulePath only matters for on-prem
            // test-compile. Example: on-prem, no test compile, null settings path and empty
            // additionalArguments gives "mvn dependency:tree  -Dverbose ...
            // -DoutputFile="dependency_tree.txt"". Trim removes the trailing space left by the
            // empty arguments, but the inner double space left by the missing settings stays.
            var mavenDependencyTreeCommandFormat = _configuration.IsCloud ? MavenDependencyTreeCommandFormatCloud :
                useTestCompile ? MavenDependencyTreeCommandWithCompileOnPrem : MavenDependencyTreeCommandFormatOnPrem;
            
            // dependency_tree.txt is the default file name, no need to change it unless we will support to run in parallel.
            return string.Format(mavenDependencyTreeCommandFormat,
                    configFilePath == null ? string.Empty : $"-s {PathUtil.SanitizeFilePath(_operatingSystemProvider, configFilePath)}",
                    $"\"{Constants.MavenDependencyTreeOutputFile}\"",
                    additionalArguments,
                    string.IsNullOrEmpty(modulePath) ? string.Empty : $"-pl {PathUtil.SanitizeFilePath(_operatingSystemProvider, modulePath)} -am")
                .Trim();
        }

        /// <summary>
        /// The native tool responsible for resolving the dependency tree of the given pom.xml
        /// </summary>
        public string BuildResolveDependenciesNativeApiArgs(string relativeFilePath, string localRepositoryFolder, string outputFilePath, bool ignorePrivateRepos)
        {
            // Gives "maven-resolver dependencies p=<pom path> l=<local repo> o=<output file>",
            // with " use-default-repo" appended when private repositories are to be ignored.
            var sanitizedFilePath = PathUtil.SanitizeFilePath(_operatingSystemProvider, relativeFilePath);
            var command = $"maven-resolver dependencies p={sanitizedFilePath} l={PathUtil.SanitizeFilePath(_operatingSystemProvider, localRepositoryFolder)} o={PathUtil.SanitizeFilePath(_operatingSystemProvider, outputFilePath)}";
            if (ignorePrivateRepos)
            {
                command += " use-default-repo";
            }

            return command;
        }
        
        public string BuildResolveRepositoriesNativeApiArgs(string relativeFilePath, string localRepositoryFolder, string outputFilePath)
        {
            // Same p/l/o layout as the dependencies command, but for the repositories subcommand
            // and with no repository flag.
            var sanitizedFilePath = PathUtil.SanitizeFilePath(_operatingSystemProvider, relativeFilePath);
            return $"maven-resolver repositories p={sanitizedFilePath} l={PathUtil.SanitizeFilePath(_operatingSystemProvider, localRepositoryFolder)} o={PathUtil.SanitizeFilePath(_operatingSystemProvider, outputFilePath)}";
        }
    }
}

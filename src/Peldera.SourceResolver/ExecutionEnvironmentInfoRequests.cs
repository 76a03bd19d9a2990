/*
 * The execution-environment info requests of the package managers whose resolvers are not part of
 * this program; SourceResolver sends one for each such environment it is given.
 */
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.PackageManagersDomain.ExecutionEnvironmentInfo;

namespace Peldera.SourceResolver.Bower
{
    /// <summary>
    /// Holds the environment passed in without checking it; nothing ties it to Bower, so the caller
    /// chooses which environment the request names.
    /// </summary>
    public sealed class BowerExecutionEnvironmentInfoRequest(ExecutionEnvironment executionEnvironment) : IExecutionEnvironmentInfoRequest
    {
        public ExecutionEnvironment ExecutionEnvironment { get; } = executionEnvironment;
    }
}

namespace Peldera.SourceResolver.CocoaPods
{
    /// <summary>
    /// Has the same shape as the Bower request: the primary-constructor parameter is copied into a
    /// get-only property and is fixed once the request is built.
    /// </summary>
    public sealed class CocoaPodsExecutionEnvironmentInfoRequest(ExecutionEnvironment executionEnvironment) : IExecutionEnvironmentInfoRequest
    {
        public ExecutionEnvironment ExecutionEnvironment { get; } = executionEnvironment;
    }
}

namespace Peldera.SourceResolver.Composer
{
    /// <summary>
    /// Only its type tells Composer's request apart from the others, as the data it carries is the
    /// same.
    /// </summary>
    public sealed class ComposerExecutionEnvironmentInfoRequest(ExecutionEnvironment executionEnvironment) : IExecutionEnvironmentInfoRequest
    {
        public ExecutionEnvironment ExecutionEnvironment { get; } = executionEnvironment;
    }
}

namespace Peldera.SourceResolver.Cpan
{
    /// <summary>
    /// Carries a single ExecutionEnvironment and has no behaviour of its own.
    /// </summary>
    public sealed class CpanExecutionEnvironmentInfoRequest(ExecutionEnvironment executionEnvironment) : IExecutionEnvironmentInfoRequest
    {
        public ExecutionEnvironment ExecutionEnvironment { get; } = executionEnvironment;
    }
}

namespace Peldera.SourceResolver.GoModules
{
    /// <summary>
    /// The property is set from the constructor argument and has no setter, so a request cannot be
    /// pointed at another environment later.
    /// </summary>
    public sealed class GoModulesExecutionEnvironmentInfoRequest(ExecutionEnvironment executionEnvironment) : IExecutionEnvironmentInfoRequest
    {
        public ExecutionEnvironment ExecutionEnvironment { get; } = executionEnvironment;
    }
}

namespace Peldera.SourceResolver.Gradle
{
    /// <summary>
    /// Accepts any ExecutionEnvironment value, including one that is not Gradle's; no validation
    /// happens here.
    /// </summary>
    public sealed class GradleExecutionEnvironmentInfoRequest(ExecutionEnvironment executionEnvironment) : IExecutionEnvironmentInfoRequest
    {
        public ExecutionEnvironment ExecutionEnvironment { get; } = executionEnvironment;
    }
}

namespace Peldera.SourceResolver.Ivy
{
    /// <summary>
    /// Like the other requests here, it is a plain carrier of one environment for whatever handles
    /// IExecutionEnvironmentInfoRequest.
    /// </summary>
    public sealed class IvyExecutionEnvironmentInfoRequest(ExecutionEnvironment executionEnvironment) : IExecutionEnvironmentInfoRequest
    {
        public ExecutionEnvironment ExecutionEnvironment { get; } = executionEnvironment;
    }
}

namespace Peldera.SourceResolver.Npm
{
    /// <summary>
    /// Npm's request shares its namespace with Lerna's below but is a separate type.
    /// </summary>
    public sealed class NpmExecutionEnvironmentInfoRequest(ExecutionEnvironment executionEnvironment) : IExecutionEnvironmentInfoRequest
    {
        public ExecutionEnvironment ExecutionEnvironment { get; } = executionEnvironment;
    }
    /// <summary>
    /// Lerna's request lives in the Npm namespace yet is its own type, so it is told apart from
    /// Npm's by type alone.
    /// </summary>
    public sealed class LernaExecutionEnvironmentInfoRequest(ExecutionEnvironment executionEnvironment) : IExecutionEnvironmentInfoRequest
    {
        public ExecutionEnvironment ExecutionEnvironment { get; } = executionEnvironment;
    }
}

namespace Peldera.SourceResolver.Nuget
{
    public sealed class NugetExecutionEnvironmentInfoRequest(ExecutionEnvironment executionEnvironment) : IExecutionEnvironmentInfoRequest
    {
        public ExecutionEnvironment ExecutionEnvironment { get; } = executionEnvironment;
    }
}

namespace Peldera.SourceResolver.Pip
{
    public sealed class PipExecutionEnvironmentInfoRequest(ExecutionEnvironment executionEnvironment) : IExecutionEnvironmentInfoRequest
    {
        public ExecutionEnvironment ExecutionEnvironment { get; } = executionEnvironment;
    }
}

namespace Peldera.SourceResolver.Poetry
{
    /// <summary>
    /// A distinct type from Pip's request, even though the two carry identical data.
    /// </summary>
    public sealed class PoetryExecutionEnvironmentInfoRequest(ExecutionEnvironment executionEnvironment) : IExecutionEnvironmentInfoRequest
    {
        public ExecutionEnvironment ExecutionEnvironment { get; } = executionEnvironment;
    }
}

namespace Peldera.SourceResolver.Sbt
{
    public sealed class SbtExecutionEnvironmentInfoRequest(ExecutionEnvironment executionEnvironment) : IExecutionEnvironmentInfoRequest
    {
        public ExecutionEnvironment ExecutionEnvironment { get; } = executionEnvironment;
    }
}

namespace Peldera.SourceResolver.SwiftPm
{
    public sealed class SwiftPmExecutionEnvironmentInfoRequest(ExecutionEnvironment executionEnvironment) : IExecutionEnvironmentInfoRequest
    {
        public ExecutionEnvironment ExecutionEnvironment { get; } = executionEnvironment;
    }
}

namespace Peldera.SourceResolver.Uv
{
    /// <summary>
    /// Holds just the environment it was constructed with, like every request in this set.
    /// </summary>
    public sealed class UvExecutionEnvironmentInfoRequest(ExecutionEnvironment executionEnvironment) : IExecutionEnvironmentInfoRequest
    {
        public ExecutionEnvironment ExecutionEnvironment { get; } = executionEnvironment;
    }
}

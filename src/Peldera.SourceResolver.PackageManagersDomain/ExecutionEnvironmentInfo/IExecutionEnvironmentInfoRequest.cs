using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;

namespace Peldera.SourceResolver.PackageManagersDomain.ExecutionEnvironmentInfo;

public interface IExecutionEnvironmentInfoRequest : MediatR.IRequest
{
    /// <summary>
    /// A command to activate package manager in execution environment.
    /// For example:
    /// In npm (powershell): `npm version`.
    /// In python3 (poetry): `python3 -s poetry --version`
    /// </summary>
    ExecutionEnvironment ExecutionEnvironment { get; }
}

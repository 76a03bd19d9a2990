/*
 * Contract for resolving, per execution environment, the package manager image to run and an
 * optional CA certificate.
 */
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;

namespace Peldera.SourceResolver.CommandExecution.Container.ContainerManagement;

public interface IExecutionEnvironmentDataProvider {
    string GetPackageManagerImage(ExecutionEnvironment executionEnvironment);
    Certificate? GetCaCertificate(ExecutionEnvironment executionEnvironment);
}

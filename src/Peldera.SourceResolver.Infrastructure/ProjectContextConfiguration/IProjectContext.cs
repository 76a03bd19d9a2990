/*
 * Declares the per-project context: scan arguments, private dependency info, and the path and
 * value store from IScanContext. Deconstruct allows var (projectPath, scanArguments) = context,
 * and IDisposable lets holders release the context.
 */
using System;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanMetadata;


namespace Peldera.SourceResolver.Infrastructure.ProjectContextConfiguration;

public interface IProjectContext : IScanContext, IDisposable
{
	IScanArguments ScanArguments { get; }
	IPrivateDependencyInfo PrivateDependencyInfo { get; }

	void Deconstruct(out string projectPath, out IScanArguments scanArguments);
}

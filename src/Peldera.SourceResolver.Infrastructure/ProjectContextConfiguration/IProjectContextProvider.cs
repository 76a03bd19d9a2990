/*
 * Declares set, get and reset for a single current project context.
 */
namespace Peldera.SourceResolver.Infrastructure.ProjectContextConfiguration;

public interface IProjectContextProvider
{
	void SetProjectContext(IProjectContext projectContext);
	IProjectContext GetProjectContext();
	void ResetProjectContext();
}

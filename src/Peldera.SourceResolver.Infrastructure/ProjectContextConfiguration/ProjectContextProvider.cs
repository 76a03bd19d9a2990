/*
 * Keeps the project context in an AsyncLocal, so each async flow sees the value set in it or in
 * its callers. A value set inside a called async method does not flow back to the caller. Reset
 * disposes the context before clearing it.
 */
using System.Threading;

namespace Peldera.SourceResolver.Infrastructure.ProjectContextConfiguration;

public sealed class ProjectContextProvider : IProjectContextProvider
{
    private readonly AsyncLocal<IProjectContext> _projectContext;

    public ProjectContextProvider()
    {
        _projectContext = new AsyncLocal<IProjectContext>();
    }
    
    public void SetProjectContext(IProjectContext projectContext)
    {
        _projectContext.Value = projectContext;
    }

    public IProjectContext GetProjectContext()
    {
        return _projectContext.Value;
    }

    public void ResetProjectContext()
    {
        if (_projectContext.Value == null)
        {
            return;
        }

        _projectContext.Value.Dispose();
        _projectContext.Value = null;
    }
}

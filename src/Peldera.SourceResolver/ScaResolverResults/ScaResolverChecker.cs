using System.IO.Abstractions;
using Newtonsoft.Json;
using Peldera.SourceResolver.PackageManagersDomain.Models;

namespace Peldera.SourceResolver.ScaResolverResults;

public interface IScaResolverChecker
{
    /// <summary>
    /// The results a ScaResolver run wrote, when the project is only such a results file; else null.
    /// </summary>
    Task<SourceResolverResult> CheckIfItComesFromScaResolver(string projectPath);
}

/// <summary>
/// A project made of one file named as ScaResolver names its results (project-sca-time.json) is
/// read back as the scan's result.
/// </summary>
public sealed class ScaResolverChecker(IFileSystem fileSystem) : IScaResolverChecker
{
    public async Task<SourceResolverResult> CheckIfItComesFromScaResolver(string projectPath)
    {
        var files = fileSystem.Directory.GetFiles(projectPath, "*", SearchOption.AllDirectories);

        if (files.Length != 1 || !fileSystem.Path.GetFileName(files[0]).Contains("-sca-") || !files[0].EndsWith(".json"))
        {
            return null;
        }

        return JsonConvert.DeserializeObject<SourceResolverResult>(await fileSystem.File.ReadAllTextAsync(files[0]));
    }
}

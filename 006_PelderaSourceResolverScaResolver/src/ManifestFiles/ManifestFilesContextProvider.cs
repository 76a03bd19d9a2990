using System.Collections.Generic;
using System.Threading;

namespace Peldera.SourceResolver.ScaResolver.ManifestFiles;

internal sealed class ManifestFilesContextProvider : IManifestFilesContextProvider
{
    private readonly AsyncLocal<List<ManifestFile>> _manifestFiles = new();

    public void AddManifest(ManifestFile manifestFile)
    {
        (_manifestFiles.Value ??= []).Add(manifestFile);
    }

    public IReadOnlyCollection<ManifestFile> GetManifests()
    {
        return _manifestFiles.Value ?? [];
    }
}

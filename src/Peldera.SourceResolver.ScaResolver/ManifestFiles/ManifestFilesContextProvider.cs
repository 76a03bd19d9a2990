using System.Collections.Generic;

namespace Peldera.SourceResolver.ScaResolver.ManifestFiles;

internal sealed class ManifestFilesContextProvider : IManifestFilesContextProvider
{
    // Each scan runs in its own lifetime scope, which has its own provider.
    private readonly List<ManifestFile> _manifestFiles = [];

    public void AddManifest(ManifestFile manifestFile)
    {
        _manifestFiles.Add(manifestFile);
    }

    public IReadOnlyCollection<ManifestFile> GetManifests()
    {
        return _manifestFiles;
    }
}

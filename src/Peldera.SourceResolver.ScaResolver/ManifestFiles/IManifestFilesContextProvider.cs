/*
 * Contract for adding manifest files to a collection and reading back the ones added.
 */
using System.Collections.Generic;

namespace Peldera.SourceResolver.ScaResolver.ManifestFiles;

public interface IManifestFilesContextProvider
{
    void AddManifest(ManifestFile manifestFile);
    IReadOnlyCollection<ManifestFile> GetManifests();
}

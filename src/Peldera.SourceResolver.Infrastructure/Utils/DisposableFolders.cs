/*
 * Deletes a fixed list of directories recursively on the first Dispose, skipping any that no
 * longer exist.
 */
using Peldera.Logging.Abstractions.Interfaces;
using System.IO.Abstractions;

namespace Peldera.SourceResolver.Infrastructure.Utils
{
    public sealed class DisposableFolders : IDisposable
    {
        private readonly Disposable _folderCleaner;

        public DisposableFolders(IReadOnlyList<string> paths, IExtendedLogger logger, IFileSystem fileSystem)
        {
            Paths = paths;
            // If one deletion throws, Disposable logs it and the remaining paths are left in
            // place, and since the action runs only once they are never retried.
            _folderCleaner = new Disposable(() =>
            {
                foreach (var path in paths)
                {
                    if (fileSystem.Directory.Exists(path))
                    {
                        logger.Debug("Deleting folder " + path);
                        new DirectoryInfo(path).Delete(recursive: true);
                    }
                }
            }, logger);

        }
        
        private IReadOnlyList<string> Paths { get; }

        public void Dispose()
        {
            _folderCleaner.Dispose();
        }

        /// <summary>
        /// Joins the paths with commas, for use in log messages.
        /// </summary>
        public override string ToString() => Paths == null ? string.Empty : string.Join(", ", Paths);
    }
}

/*
 * Owns a directory path and deletes the directory with all its contents when disposed. Create
 * makes the directory and returns the same instance, so it can be chained after construction.
 * Deletion goes through a Disposable, so it runs at most once and logs failures instead of
 * throwing. Existence checks use the injected IFileSystem, while deletion uses System.IO directly.
 */
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.OperatingSystem;
using System.IO.Abstractions;

namespace Peldera.SourceResolver.Infrastructure.Utils
{
    public sealed class DisposableFolder : IDisposable
    {
        private readonly IOperatingSystemProvider _operatingSystemProvider;
        private readonly Disposable _folderCleaner;
        private readonly IFileSystem _fileSystem;
        private readonly IExtendedLogger _logger;

        public DisposableFolder(string path, IExtendedLogger logger, IOperatingSystemProvider operatingSystemProvider, IFileSystem fileSystem)
        {
            _folderCleaner = new Disposable(DisposeFolder, logger);
            _operatingSystemProvider = operatingSystemProvider;
            _fileSystem = fileSystem;
            _logger = logger;
            Path = path;
        }

        public DisposableFolder Create()
        {
            _fileSystem.Directory.CreateDirectory(Path);
            return this;
        }

        public string Path { get; }

        public void Dispose()
        {
            // When the directory is missing the cleaner is not run, so its one-time flag stays
            // unset and a later Dispose can still delete a folder that appears afterwards.
            if (_fileSystem.Directory.Exists(Path))
            {
                _folderCleaner.Dispose();
            }
        }

        private void DisposeFolder()
        {
            var directory = new DirectoryInfo(Path);

            try
            {
                directory.Delete(recursive: true);
            }
            catch (Exception e)
            {
                // Retries only when the folder still exists on Windows, where read-only files
                // block deletion, by clearing attributes first; an exception from the retry
                // escapes to Disposable, which logs it.
                if (_fileSystem.Directory.Exists(Path) && _operatingSystemProvider.IsWindows())
                {
                    ChangeFileAttributes(directory);
                    directory.Delete(recursive: true);
                }
                else
                {
                    _logger.Warning("Failed to delete " + Path, e);
                }
            }
        }

        /// <summary>
        /// Recursively sets every file's attributes to Normal; each call catches and logs its own
        /// errors, so a failure in one subfolder does not stop its parent from continuing.
        /// </summary>
        private void ChangeFileAttributes(DirectoryInfo dirInfo)
        {
            try
            {
                var files = dirInfo.GetFiles();
                var folders = dirInfo.GetDirectories();

                foreach (var file in files)
                {
                    file.Attributes = FileAttributes.Normal;
                }

                foreach (var folder in folders)
                {
                    ChangeFileAttributes(folder);
                }
            }
            catch (Exception e)
            {
                _logger.Warning("Failed to change file attributes in " + Path, e);
            }
        }

        public override string ToString() => Path;
    }
}

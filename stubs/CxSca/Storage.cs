/*
 * Stand-in for the CxSca.Storage libraries (S3 object storage, which cannot be reached here):
 * a storage client that writes objects into a folder on disk, and the null client used when storage is off.
 */
namespace CxSca.Storage.Abstractions
{
    public sealed class UploadOptions
    {
        public bool Overwrite { get; set; }
    }

    public interface IStorageClient
    {
        Task UploadStreamAsync(Stream stream, string key, UploadOptions options);
    }

    /// <summary>Stores each object as a file under a root folder (STORAGE_ROOT, or a temp folder).</summary>
    public sealed class FolderStorageClient : IStorageClient
    {
        private readonly string _root;

        public FolderStorageClient() : this(Environment.GetEnvironmentVariable("STORAGE_ROOT") ?? Path.Combine(Path.GetTempPath(), "sca-storage"))
        {
        }

        public FolderStorageClient(string root)
        {
            _root = root;
        }

        public async Task UploadStreamAsync(Stream stream, string key, UploadOptions options)
        {
            var path = Path.Combine(_root, key);
            if (File.Exists(path) && options?.Overwrite != true) throw new IOException($"{key} already exists");
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            await using var file = File.Create(path);
            await stream.CopyToAsync(file);
        }
    }
}

namespace CxSca.Storage.Abstractions.Null
{
    public sealed class NullStorageClient : IStorageClient
    {
        public Task UploadStreamAsync(Stream stream, string key, UploadOptions options) => Task.CompletedTask;
    }
}

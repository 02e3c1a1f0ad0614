// Stand-in for PCLExt.FileStorage (not served here): a file named by its path, worked on through System.IO.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace PCLExt.FileStorage
{
    public interface IFile
    {
        bool Exists { get; }

        long Size { get; }

        Task DeleteAsync(CancellationToken cancellationToken = default);

        Task<byte[]> ReadAllBytesAsync(CancellationToken cancellationToken = default);
    }
}

namespace PCLExt.FileStorage.Files
{
    public class FileFromPath : IFile
    {
        private readonly string _path;

        public FileFromPath(string path)
        {
            _path = path;
        }

        public bool Exists => File.Exists(_path);

        public long Size => new FileInfo(_path).Length;

        public Task DeleteAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                File.Delete(_path);
                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                return Task.FromException(ex);
            }
        }

        public Task<byte[]> ReadAllBytesAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                return Task.FromResult(File.ReadAllBytes(_path));
            }
            catch (Exception ex)
            {
                return Task.FromException<byte[]>(ex);
            }
        }
    }
}

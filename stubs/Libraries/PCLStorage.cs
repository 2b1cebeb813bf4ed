// Stand-in for the PCLStorage package (not served here): the app's local storage is a real folder,
// $ZIPATENANT_HOME when it is set, else ZipaTenant under the user's local application-data folder.
using System;
using System.IO;
using System.Threading.Tasks;

namespace PCLStorage
{
    public enum CreationCollisionOption { OpenIfExists }

    public enum ExistenceCheckResult { NotFound, FileExists, FolderExists }

    public enum FileAccess { Read }

    public interface IFile
    {
        Task<Stream> OpenAsync(FileAccess fileAccess);
        Task WriteAllTextAsync(string contents);
    }

    public interface IFolder
    {
        string Path { get; }
        Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option);
        Task<ExistenceCheckResult> CheckExistsAsync(string name);
        Task<IFile> GetFileAsync(string name);
    }

    public class FileSystem
    {
        public static FileSystem Current { get; } = new FileSystem();

        public IFolder LocalStorage
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("ZIPATENANT_HOME");
                if (string.IsNullOrEmpty(path))
                {
                    path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZipaTenant");
                }
                Directory.CreateDirectory(path);
                return new LocalFolder(path);
            }
        }
    }

    class LocalFolder : IFolder
    {
        public string Path { get; }

        public LocalFolder(string path)
        {
            Path = path;
        }

        public Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option)
        {
            string path = System.IO.Path.Combine(Path, desiredName);
            if (!File.Exists(path))
            {
                File.WriteAllText(path, "");
            }
            return Task.FromResult<IFile>(new LocalFile(path));
        }

        public Task<ExistenceCheckResult> CheckExistsAsync(string name)
        {
            string path = System.IO.Path.Combine(Path, name);
            if (File.Exists(path))
            {
                return Task.FromResult(ExistenceCheckResult.FileExists);
            }
            return Task.FromResult(Directory.Exists(path) ? ExistenceCheckResult.FolderExists : ExistenceCheckResult.NotFound);
        }

        public Task<IFile> GetFileAsync(string name)
        {
            string path = System.IO.Path.Combine(Path, name);
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("File not found: " + path, path);
            }
            return Task.FromResult<IFile>(new LocalFile(path));
        }
    }

    class LocalFile : IFile
    {
        public string Path { get; }

        public LocalFile(string path)
        {
            Path = path;
        }

        public Task<Stream> OpenAsync(FileAccess fileAccess)
        {
            // The access argument is ignored and the file always opens read-only, whereas
            // PCLStorage opens it for writing too on ReadAndWrite, a value this stub's FileAccess
            // lacks.
            return Task.FromResult<Stream>(File.OpenRead(Path));
        }

        public Task WriteAllTextAsync(string contents)
        {
            File.WriteAllText(Path, contents);
            return Task.CompletedTask;
        }
    }
}

// Stand-in for PCLStorage's FileSystemFolder and FileSystemFile: IFolder and IFile over a path on disk.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace PCLStorage
{
    public class FileSystemFolder : IFolder
    {
        public FileSystemFolder(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Task<ExistenceCheckResult> CheckExistsAsync(string name)
        {
            var path = System.IO.Path.Combine(Path, name);
            if (Directory.Exists(path))
                return Task.FromResult(ExistenceCheckResult.FolderExists);
            return Task.FromResult(File.Exists(path) ? ExistenceCheckResult.FileExists : ExistenceCheckResult.NotFound);
        }

        public Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option)
        {
            // OpenIfExists: creating a folder that is already there opens it.
            var path = System.IO.Path.Combine(Path, desiredName);
            // The option is ignored here, unlike PCLStorage, where an existing folder makes
            // FailIfExists throw, ReplaceExisting delete it first and GenerateUniqueName choose
            // another name.
            Directory.CreateDirectory(path);
            return Task.FromResult<IFolder>(new FileSystemFolder(path));
        }

        public Task<IList<IFile>> GetFilesAsync()
        {
            IList<IFile> files = Directory.GetFiles(Path).Select(f => (IFile)new FileSystemFile(f)).ToList();
            return Task.FromResult(files);
        }
    }

    public class FileSystemFile : IFile
    {
        public FileSystemFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public string Name => System.IO.Path.GetFileName(Path);

        public Task<Stream> OpenAsync(FileAccess fileAccess)
        {
            Stream stream = fileAccess == FileAccess.Read
                ? File.OpenRead(Path)
                : File.Open(Path, FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite);
            return Task.FromResult(stream);
        }

        public Task DeleteAsync()
        {
            File.Delete(Path);
            return Task.CompletedTask;
        }
    }
}

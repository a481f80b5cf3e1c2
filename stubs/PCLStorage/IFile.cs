// Stand-in for PCLStorage's IFile and FileAccess: a file the library reads and then deletes.
using System.IO;
using System.Threading.Tasks;

namespace PCLStorage
{
    public enum FileAccess { Read, ReadAndWrite }

    public interface IFile
    {
        string Name { get; }

        Task<Stream> OpenAsync(FileAccess fileAccess);

        Task DeleteAsync();
    }
}

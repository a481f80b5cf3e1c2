// Stand-in for PCLStorage's IFolder and its enums: a folder the library checks, opens and lists.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PCLStorage
{
    public enum ExistenceCheckResult { NotFound, FileExists, FolderExists }

    public enum CreationCollisionOption { OpenIfExists }

    public interface IFolder
    {
        Task<ExistenceCheckResult> CheckExistsAsync(string name);

        Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option);

        Task<IList<IFile>> GetFilesAsync();
    }
}

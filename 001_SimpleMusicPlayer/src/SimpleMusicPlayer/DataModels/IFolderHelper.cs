/*
 * Abstracts file-system browsing: IFolderHelper hands out folder items for fixed locations or for
 * a given path, and each IFolderItem exposes its path details, whether it is a folder, its parent,
 * and asynchronous listings of its contents.
 */
using System.Threading.Tasks;
using System.Collections.Generic;

namespace SimpleMusicPlayer.DataModels
{
    public interface IFolderHelper
    {
        IFolderItem GetMusicFolder();

        IFolderItem GetTopFolder();

        IFolderItem GetSDFolder();

        IFolderItem GetDownloadFolder();

        IFolderItem GetFolderItem(string path);
    }

    public interface IFolderItem
    {
        string FullPath {get;}
        string Name {get;set;}
        string ParentPath {get;}
        string FileType {get;}
        bool IsFolder {get;}

        IFolderItem GetParent();
        Task<IList<IFolderItem>> GetFolderContentAsync();
        Task<IList<IFolderItem>> GetFoldersAsync ();
        Task<IList<IFolderItem>> GetFilesAsync ();  
    }
}

/*
 * Wraps one Android file or directory as an IFolderItem for browsing storage. The constructor
 * reads path, name and directory flag once, and for files takes the extension. The three async
 * listing methods share GetContent, which lists the directory's children and wraps each as a new
 * FolderItem. Only ParentPath and GetParent read the underlying file again.
 */
using SimpleMusicPlayer.DataModels;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SimpleMusicPlayer.Droid.DataModels
{
    public class FolderItem : IFolderItem
    {
        /// <summary>
        /// Selects which children GetContent keeps; All keeps every entry the listing returns.
        /// </summary>
        private enum ContentType { All, Folders, Files }

        private Java.IO.File file;
        private string fullPath;
        private string name;
        private string fileType;
        private bool isFolder;

        public FolderItem(Java.IO.File newFile)
        {
            file = newFile;
            fullPath = file.AbsolutePath;
            name = file.Name;
            isFolder = file.IsDirectory;

            // Folders skip this, so their FileType stays null.
            if (!isFolder)
            {
                // Text after the last dot, e.g. "song.mp3" gives "mp3"; with no dot LastIndexOf is
                // -1, so "README" yields the whole name.
                fileType = name.Substring(name.LastIndexOf(".") + 1);
            }
        }

        public string FileType
        {
            get
            {
                return fileType;
            }
        }

        public string FullPath
        {
            get
            {
                return fullPath;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
            // Changes only the display name; FullPath, FileType and the file on disk stay as they
            // were.
            set
            {
                name = value;
            }
        }

        public string ParentPath
        {
            get
            {
                return file.Parent;
            }
        }

        public bool IsFolder
        {
            get
            {
                return isFolder;
            }
        }
        
        public async Task<IList<IFolderItem>> GetFolderContentAsync()
        {
            return await GetContent(ContentType.All);
        }

        /// <summary>
        /// Returns null when the file has no parent, such as at the filesystem root.
        /// </summary>
        public IFolderItem GetParent()
        {
            Java.IO.File parentFile = file.ParentFile;
            if (parentFile != null)
            {
                return new FolderItem(parentFile);
            }
            return null;
        }

        public async Task<IList<IFolderItem>> GetFoldersAsync()
        {
            return await GetContent(ContentType.Folders);
        }

        public async Task<IList<IFolderItem>> GetFilesAsync()
        {
            return await GetContent(ContentType.Files);
        }

        /// <summary>
        /// The caller gets null, not an empty list, when the listing is null, so null checks are
        /// needed above.
        /// </summary>
        private async Task<IList<IFolderItem>> GetContent(ContentType type)
        {
            List<IFolderItem> list = new List<IFolderItem>();
            Java.IO.File[] files = await file.ListFilesAsync();

            if (files == null)
            {
                return null;
            }

            for (int i = 0; i < files.Length; i++)
            {
                FolderItem innerFile;

                switch (type)
                {
                    case ContentType.Folders:
                        if (files[i].IsDirectory)
                        {
                            innerFile = new FolderItem(files[i]);
                            list.Add(innerFile);
                        }
                        break;

                    // Uses IsFile rather than !IsDirectory, so an entry that is neither shows up
                    // only under All.
                    case ContentType.Files:
                        if (files[i].IsFile)
                        {
                            innerFile = new FolderItem(files[i]);
                            list.Add(innerFile);
                        }
                        break;

                    default:
                        innerFile = new FolderItem(files[i]);
                        list.Add(innerFile);
                        break;
                }
            }

            return list;
        }
    }

}

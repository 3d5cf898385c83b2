using System.Xml.Linq;
using System.Collections.Generic;
using SimpleMusicPlayer.DataModels;

namespace SimpleMusicPlayer.Tools
{
    /// <summary>
    /// Builds Song objects, either as a list from folder items or singly from one XML element.
    /// </summary>
    public interface ISongCreator
    {
        IList<Song> CreateSongs (IFolderItem[] items);

        Song CreateNewSong (XElement songElement);
    }
}

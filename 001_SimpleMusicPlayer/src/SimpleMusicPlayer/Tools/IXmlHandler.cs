using System;
using System.Collections.Generic;
using SimpleMusicPlayer.DataModels;

namespace SimpleMusicPlayer.Tools
{
    /// <summary>
    /// Playlist storage contract keyed by playlist name: it lists, creates, fetches, clears and
    /// removes playlists, removes or moves songs within a named playlist, and gives access to a
    /// standard playlist and its name.
    /// </summary>
    public interface IXmlHandler
    {
        Playlist GetStdPlaylist();

        /// <summary>
        /// Takes no playlist name, unlike the remove and move calls.
        /// </summary>
        void AddSongsToPlaylist (Song[] songs);

        void RefreshPlaylist();

        void ClearPlaylist(string name);

        void RemoveSongFromPlaylist(Song song, string playlistName);

        void MoveSong(Song song, int newPos, string playlistName);
                 
        IList<string> GetPlaylists();

        void CreatePlaylist(string name);

        void RemovePlaylist(string name);

        Playlist FetchPlaylist(string name);

        String GetStdPlaylistName();
    }
}

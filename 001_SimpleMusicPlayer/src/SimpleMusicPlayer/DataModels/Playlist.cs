/*
 * Keeps the ordered songs of one named playlist and drives the shared music player through them:
 * play, pause, stop, next, previous, shuffle and a user queue that takes priority over the normal
 * order. Init subscribes to the player's Completion event, so a song that finishes advances
 * through PlayNext. List edits are written to the service's XmlHandler under the playlist name and
 * announced through SongListChanged, while playback changes go through PlaylistChanged. Songs call
 * back through the internal Selected, Remove, MoveUp, MoveDown and Queue methods, which reach this
 * playlist because FillList sets each song's parent. Dispose undoes the subscription, stops
 * playback, clears the lists and releases the player.
 */
using SimpleMusicPlayer.DataModels;
using SimpleMusicPlayer.Services;
using SimpleMusicPlayer.Tools;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;

namespace SimpleMusicPlayer.DataModels
{
    /*
     * What exactly is a playlist?
     * 
     * Songs in order and their states and options
     */
    public class Playlist : IDisposable
    {
        #region Variables, Events, Properties
        /// <summary>
        /// Handlers receive only the new state and EventArgs.Empty, with no sender.
        /// </summary>
        public delegate void PlaylistChangedEventHandler(PlaylistState state, EventArgs args);
        public delegate void SongListChangedEventHandler(SongListState state, EventArgs args);

        /// <summary>
        /// List order is play order; currentSongPosition is the index of currentSong in it, and
        /// both are set together in PrepareCurrenSong.
        /// </summary>
        private List<Song> songList;
        private Song currentSong;
        private int currentSongPosition;

        /// <summary>
        /// Holds whatever state OnPlaylistChanged last raised.
        /// </summary>
        private PlaylistState playlistState;
        private IMusicPlayer musicPlayer;
        /// <summary>
        /// Songs queued by the user, which PlayNext plays before shuffle or sequential order;
        /// StopSong and ClearLists empty it.
        /// </summary>
        private Queue listQueue;

        private string _name;
        public string Name { get { return _name; } }
        public void SetName(string newName) { _name = newName; }

        private bool _shuffle;
        public bool Shuffle { get { return _shuffle; } set { _shuffle = value; } }


        public event SongListChangedEventHandler SongListChanged;
        protected virtual void OnSongListChanged(SongListState state)
        {
            if (SongListChanged != null)
            {
                SongListChanged(state, EventArgs.Empty);
            }
        }

        public event PlaylistChangedEventHandler PlaylistChanged;
        protected virtual void OnPlaylistChanged(PlaylistState state)
        {
            // The state is stored before handlers run, so a handler calling GetPlaylistState sees
            // the new value.
            playlistState = state;
            if (PlaylistChanged != null)
            {
                PlaylistChanged(state, EventArgs.Empty);
            }
        }
        #endregion

        #region Constructors
        public Playlist()
        {
            Init();
        }

        public Playlist(Song[] songs)
        {
            Init();
            FillList(songs);
        }

        private void Init()
        {
            songList = new List<Song>();
            listQueue = new Queue();

            // The player comes from the service singleton, so every playlist shares it and each
            // one adds its own Completion handler until Dispose removes it.
            musicPlayer = MusicPlayerService.Instance.MusicPlayer;
            musicPlayer.Completion += MusicPlayer_Completion;
        }
        #endregion

        #region Basic Functions
        public PlaylistState GetPlaylistState()
        {
            return playlistState;
        }

        public IMusicPlayer GetMusicPlayer()
        {
            return musicPlayer;
        }

        private void FillList(Song[] songs)
        {
            foreach(Song song in songs)
            {
                // Sets the parent so the song's events come back to this playlist; songs are
                // appended without any duplicate check.
                song.SetParent(this);
                songList.Add(song);
            }
        }

        public IReadOnlyList<Song> SongList
        {
            get
            {
                return songList;
            }
        }

        public void AddSongsToPlaylist(Song[] songs)
        {
            if (songs != null)
            {
                int lastCount = songList.Count;
                FillList(songs);
                // Comparing counts skips the XML write and the event when an empty array adds
                // nothing.
                if (lastCount != songList.Count){
                    MusicPlayerService.Instance.XmlHandler.AddSongsToPlaylist(songs);
                    OnSongListChanged(SongListState.Added);
                }
            }
        }

        public void AddFilesToPlaylist(IList<IFolderItem> filesList)
        {
            if (filesList == null)
            {
                return;
            }

            // A null result from CreateSongs adds nothing.
            IList<Song> tempSongList = MusicPlayerService.Instance.SongCreator.CreateSongs(filesList.ToArray());

            if (tempSongList != null)
            {
                AddSongsToPlaylist(tempSongList.ToArray());
            }
        }

        public void SetCurrentSong(Song song)
        {
            for (int i = 0; i < songList.Count; i++)
            {
                // Matching uses Equals; a song not in the list changes nothing and raises no
                // event.
                if (songList.ElementAt(i).Equals(song))
                {
                    PrepareCurrenSong(songList.ElementAt(i), i);
                    OnPlaylistChanged(PlaylistState.NewSong);
                    break;
                }
            }
        }

        public Song GetCurrentSong()
        {
            return currentSong;
        }

        public int GetCurrentIndex()
        {
            return currentSongPosition;
        }

        private void PrepareCurrenSong(Song song, int position)
        {
            currentSong = song;
            currentSongPosition = position;
        }

        public void PlaySong()
        {
            if (currentSong != null)
            {
                // When the player already holds this song, PrepareAudio is skipped, so Play
                // resumes a paused song instead of reloading it.
                if (!(currentSong == musicPlayer.CurrentSong))
                {
                    try
                    {
                        musicPlayer.PrepareAudio(currentSong);
                    }
                    catch (Exception ex)
                    {
                        // The song is marked with its error before rethrowing, so PlayNext and
                        // PlayPrevious can catch it and move on.
                        SetError(ex, currentSong);
                        throw ex;
                    }
                }

                musicPlayer.Play();

                OnPlaylistChanged(PlaylistState.Playing);

                return;
            }

            // With no current song, as after StopSong, playback starts at the first song, or at a
            // random one when shuffling.
            if (songList.Count() > 0)
            {
                if (_shuffle)
                {
                    var index = NextShufflePos();
                    PrepareCurrenSong(songList.ElementAt(index), index);
                }
                else
                {
                    PrepareCurrenSong(songList.ElementAt(0), 0);
                }
                
                try
                {
                    musicPlayer.PrepareAudio(currentSong);
                }
                catch (Exception ex)
                {
                    SetError(ex, currentSong);
                    throw ex;
                }
                musicPlayer.Play();

                // A newly chosen song raises NewSong first and then Playing.
                OnPlaylistChanged(PlaylistState.NewSong);
                OnPlaylistChanged(PlaylistState.Playing);
            }
        }

        public void PauseSong()
        {
            // Pause is announced only when something was actually playing.
            if (musicPlayer.IsPlaying())
            {
                musicPlayer.Pause();
                OnPlaylistChanged(PlaylistState.Pause);
            }
        }

        public void StopSong()
        {
            musicPlayer.Stop();
            // Resetting to index 0 with no current song makes the next PlaySong start over through
            // the branch that picks a song.
            currentSongPosition = 0;
            currentSong = null;
            listQueue.Clear();
            OnPlaylistChanged(PlaylistState.Stop);
        }

        public void NextSong()
        {
            PlayNext();
        }

        public void PreviousSong()
        {
            PlayPrevious();
        }

        private void MusicPlayer_Completion(object sender, EventArgs e)
        {
            PlayNext();
        }

        private void PlayPrevious()
        {
            if (songList.Count == 0)
            {
                return;
            }

            // Steps back one place, wrapping from the first song to the last; the Count check
            // below always holds after the early return.
            if (currentSongPosition > 0)
            {
                PrepareCurrenSong(songList.ElementAt(currentSongPosition - 1), currentSongPosition - 1);
            }
            else if (SongList.Count() > 0)
            {
                PrepareCurrenSong(songList.ElementAt(SongList.Count() - 1), SongList.Count() - 1);
            }

            OnPlaylistChanged(PlaylistState.NewSong);

            try
            {
                PlaySong();
            }
            catch (Exception ex)
            {
                // On failure it keeps stepping back until index 0. Example with three songs at
                // index 0: it wraps to 2; if 2 fails it tries 1, then 0, and stops there.
                if (currentSongPosition != 0)
                {
                    PlayPrevious();
                }
            }
        }

        private void PlayNext()
        {
            if (songList.Count == 0)
            {
                return;
            }

            // Priority is queue, then shuffle, then the next index, then a wrap to index 0.
            if (listQueue.HasNext())
            {
                Song song = listQueue.GetNext();
                // A queued song that is no longer in the list maps to index 0 through FindSongPos.
                PrepareCurrenSong(song, FindSongPos(song));
            }
            else if (_shuffle)
            {
                int sIndex = NextShufflePos();
                PrepareCurrenSong(songList.ElementAt(sIndex), sIndex);
            }
            else if ((currentSongPosition + 1) < songList.Count)
            {
                PrepareCurrenSong(songList.ElementAt(currentSongPosition + 1), currentSongPosition + 1);
            }
            else
            {
                PrepareCurrenSong(songList.ElementAt(0), 0);
            }

            OnPlaylistChanged(PlaylistState.NewSong);

            try
            {
                PlaySong();
            }
            catch (Exception ex)
            {
                // Failures keep advancing until the last index is reached. Example with four songs
                // at index 1: if 2 fails it tries 3, and a failure there stops. When shuffling, it
                // stops only when a failed pick lands on the last index.
                if (currentSongPosition != songList.Count - 1)
                {
                    PlayNext();
                }
            }
            
        }

        public void SkipTo(int msec)
        {
            musicPlayer.SkipTo(msec);
        }

        public int GetCurrentPosition()
        {
            return musicPlayer.CurrentPosition();
        }

        #endregion
        #region BasePartyFunctions
        public void ClearSongList()
        {
            // StopSong already raises Stop; it is raised again after the list and the XML entry
            // are cleared.
            StopSong();
            ClearLists();
            MusicPlayerService.Instance.XmlHandler.ClearPlaylist(_name);
            OnSongListChanged(SongListState.Removed);
            OnPlaylistChanged(PlaylistState.Stop);
        }

        private void ClearLists()
        {
            foreach (Song song in songList)
            {
                // Each song gets PrepareToDispose before the list drops it.
                song.PrepareToDispose();
            }

            listQueue.Clear();
            songList.Clear();
        }

        private int FindSongPos(Song song)
        {
            for (int i = 0; i < songList.Count; i++)
            {
                if (songList.ElementAt(i).Equals(song))
                {
                    return i;
                }
            }
            // A song not found maps to index 0.
            return 0;
        }

        private void SetError(Exception ex, Song song)
        {
            // Types are compared exactly, so derived exceptions such as FileNotFoundException
            // match no branch and leave ErrorType as it was; HasError is still set.
            if (ex.GetType() == typeof(InvalidOperationException))
            {
                song.ErrorType = SongErrorState.CantPlayFile;
            }
            else if (ex.GetType() == typeof(IOException))
            {
                song.ErrorType = SongErrorState.FileNotFound;
            }
            else if (ex.GetType() == typeof(ArgumentException))
            {
                song.ErrorType = SongErrorState.CantPlayFile;
            }
            else if (ex.GetType() == typeof(SecurityException))
            {
                song.ErrorType = SongErrorState.CantPlayFile;
            }

            song.HasError = true;

        }

        private bool IsInList(Song song)
        {
            for (int i = 0; i < songList.Count; i++)
            {
                if (songList.ElementAt(i).Equals(song))
                {
                    return true;
                }
            }
            return false;
        }

        private int NextShufflePos()
        {
            // Picks a random index; with more than one song a repeat of the current index moves to
            // a neighbour. Example: five songs, current 3, pick 3 gives 2; current 0, pick 0 gives
            // 1. With one song it returns 0.
            var random = new Random();
            int nextPosition = random.Next(songList.Count);
            if (nextPosition == currentSongPosition && songList.Count > 1)
            {
                if (nextPosition - 1 >= 0)
                {
                    nextPosition--;
                }
                else if (nextPosition + 1 < songList.Count)
                {
                    nextPosition++;
                }
            }
            return nextPosition;
        }

        private void MoveSong(Song song, bool moveUp)
        {
            if (songList.Count < 2)
            {
                return;
            }

            int pos = FindSongPos(song);
            // Moves wrap around. Example with four songs: moving up from 0 gives newPos 3, and
            // moving down from 3 gives 0.
            int newPos = 0;

            if (moveUp)
            {
                if (pos == 0)
                {
                    newPos = songList.Count - 1;
                }
                else
                {
                    newPos = pos - 1;
                }
            }
            else
            {
                if (pos == songList.Count - 1)
                {
                    newPos = 0;
                }
                else
                {
                    newPos = pos + 1;
                }
            }

            // After RemoveAt the list is one shorter, so inserting at Count - 1 of the original
            // count appends the song at the end.
            songList.RemoveAt(pos);
            songList.Insert(newPos, song);
            // The current song keeps its place in the order wherever the move put it.
            if (IsInList(currentSong))
                currentSongPosition = FindSongPos(currentSong);
            // The XML store is told the song's new index within this playlist.
            MusicPlayerService.Instance.XmlHandler.MoveSong(song, newPos, _name);
            OnSongListChanged(SongListState.Moved);
        }

        private void RemoveSong(Song song)
        {
            int pos = FindSongPos(song);

            // The song is prepared for disposal before it leaves the list.
            song.PrepareToDispose();
            songList.RemoveAt(pos);
            // The songs after it move up a place. When the current song itself goes, the one
            // after it comes next.
            if (pos <= currentSongPosition)
                currentSongPosition--;

            // RemoveSong raises no event itself; Remove raises SongListChanged after it.
            MusicPlayerService.Instance.XmlHandler.RemoveSongFromPlaylist(song, _name);
        }
        #endregion
        #region SongEvents
        /*
         * Events from Song
         */
        internal void Selected(Song song)
        {
            SetCurrentSong(song);
            // Playback errors are swallowed here; PlaySong has already flagged the song through
            // SetError.
            try
            {
                PlaySong();
            }
            catch (Exception ex)
            {

            }
        }

        internal void Remove(Song song)
        {
            RemoveSong(song);
            OnSongListChanged(SongListState.Removed);
        }

        internal void MoveUp(Song song)
        {
            MoveSong(song, true);
        }

        internal void MoveDown(Song song)
        {
            MoveSong(song, false);
        }

        internal void Queue(Song song)
        {
            // Songs from other lists are ignored.
            if (!IsInList(song))
            {
                return;
            }

            // Toggles by the song's InQueue flag: a queued song is taken out, any other is added.
            if (song.InQueue)
            {
                listQueue.Remove(song);
            }
            else
            {
                listQueue.Add(song);
            }
        }
        #endregion

        public void Dispose()
        {
            // The handler is removed first so the shared player no longer calls into this
            // playlist.
            musicPlayer.Completion -= MusicPlayer_Completion;
            // Subscribers are dropped before StopSong, so the final Stop is not announced.
            PlaylistChanged = null;
            SongListChanged = null;
            StopSong();
            ClearLists();
            listQueue = null;
            // Release runs last, after StopSong has stopped the player.
            musicPlayer.Release();
        }
    }
}

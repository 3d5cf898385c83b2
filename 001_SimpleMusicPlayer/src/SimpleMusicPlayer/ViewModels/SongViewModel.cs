/*
 * Exposes one Song to a list row. The properties read straight from the song, and the five
 * commands call the song's own methods. Song_ValueChanged turns each change of the song into
 * PropertyChanged for the property of the same name. The subscription made in the constructor
 * lasts until Dispose, which the owning lists call when they drop the row.
 */
using System;
using System.Windows.Input;
using SimpleMusicPlayer.DataModels;
using Xamarin.Forms;

namespace SimpleMusicPlayer.ViewModels
{
    /// <summary>
    /// One line of a song list. Song.ValueChanged names the property that changed.
    /// </summary>
    public class SongViewModel : BaseViewModel, IDisposable
    {
        private Song song;

        public SongViewModel(Song song)
        {
            this.song = song;
            song.ValueChanged += Song_ValueChanged;

            // The method groups are bound to this song, so each command acts on its own song and
            // ignores any parameter.
            SelectCommand = new Command(song.Select);
            QueueCommand = new Command(song.Queue);
            DeleteCommand = new Command(song.Delete);
            MoveUpCommand = new Command(song.MoveUp);
            MoveDownCommand = new Command(song.MoveDown);
        }

        public string Title { get { return song.Title; } }
        public string Artist { get { return song.Artist; } }
        public string PlayLength { get { return song.PlayLength; } }
        public bool HasError { get { return song.HasError; } }
        public bool InQueue { get { return song.InQueue; } }
        public int QueueNumber { get { return song.QueueNumber; } }

        public ICommand SelectCommand { get; private set; }
        public ICommand QueueCommand { get; private set; }
        public ICommand DeleteCommand { get; private set; }
        public ICommand MoveUpCommand { get; private set; }
        public ICommand MoveDownCommand { get; private set; }

        public Song GetSong()
        {
            return song;
        }

        private void Song_ValueChanged(object source, SongEventArgs args)
        {
            // The SongValueChange names are the names of the properties above.
            OnPropertyChanged(args.valueChange.ToString());
        }

        public void Dispose()
        {
            song.ValueChanged -= Song_ValueChanged;
        }
    }
}

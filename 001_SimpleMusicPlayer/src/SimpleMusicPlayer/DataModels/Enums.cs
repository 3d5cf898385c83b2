/*
 * Enumerations for playlist playback state, song error kinds, list change kinds and which Song
 * property changed.
 */
namespace SimpleMusicPlayer.DataModels
{
	public enum PlaylistState {None, Playing, Pause, Stop, NewSong}
    
	public enum SongErrorState {None, CantPlayFile, FileNotFound} 
	
	public enum SongListState {None, Added, Removed, Moved}

    public enum SongValueChange { HasError, InQueue, QueueNumber }
}

namespace SimpleMusicPlayer.ViewModels
{
    /// <summary>
    /// One playlist name in PlaylistsView.
    /// </summary>
    public class PlaylistItemViewModel
    {
        public PlaylistItemViewModel(string name)
        {
            PlaylistName = name;
        }

        public string PlaylistName { get; private set; }
    }
}

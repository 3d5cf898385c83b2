/*
 * Scrolls the song list to a song. The parameterless overload finds the current song's view model
 * in the bound SongListViewModel. The other overload scrolls to any item, animated according to
 * the setting.
 */
using SimpleMusicPlayer.Services;
using SimpleMusicPlayer.Tools;
using SimpleMusicPlayer.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SimpleMusicPlayer.Views
{
	/// <summary>
	/// The current playlist's songs; the BindingContext is MainPage's PlaylistVM.
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SongListView : ContentView
	{
		public SongListView ()
		{
			InitializeComponent ();
		}

		public void ScrollToCurrent()
		{
			var listVM = BindingContext as SongListViewModel;
			var song = MusicPlayerService.Instance.CurrentPlaylist.GetCurrentSong();
			// Nothing happens when the context is not a SongListViewModel or no song is current.
			if (listVM != null && song != null)
			{
				ScrollToCurrent(listVM.FindViewModel(song));
			}
		}

		public void ScrollToCurrent(object item)
		{
			if (item != null)
			{
				songList.ScrollTo(item, ScrollToPosition.MakeVisible, SettingHandler.Instance.AnimateScroll);
			}
		}
	}
}

/*
 * Shows the menu page. The constructor shows the two stored scroll settings on their switches, and
 * each toggle writes its value straight back to SettingHandler. The buttons push EditListView or
 * PlaylistsView, or empty the current list through MainPage.Current.
 */
using SimpleMusicPlayer.Tools;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SimpleMusicPlayer.Views
{
	/// <summary>
	/// The way to EditListView and PlaylistsView, which return with PopToRootAsync, and the
	/// settings of SettingHandler.
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OptionMenuView : ContentPage
	{
		public OptionMenuView ()
		{
			InitializeComponent ();
			scrollSwitch.IsToggled = SettingHandler.Instance.ScrollToCurrent;
			animateSwitch.IsToggled = SettingHandler.Instance.AnimateScroll;
		}

		async void EditList_Clicked(object sender, System.EventArgs e)
		{
			await Navigation.PushAsync(new EditListView());
		}

		async void Playlists_Clicked(object sender, System.EventArgs e)
		{
			await Navigation.PushAsync(new PlaylistsView());
		}

		void ClearList_Clicked(object sender, System.EventArgs e)
		{
			// This relies on MainPage.Current being set, that is, on MainPage having been built
			// first.
			MainPage.Current.ClearList();
		}

		void ScrollSwitch_Toggled(object sender, ToggledEventArgs e)
		{
			SettingHandler.Instance.ScrollToCurrent = e.Value;
		}

		void AnimateSwitch_Toggled(object sender, ToggledEventArgs e)
		{
			SettingHandler.Instance.AnimateScroll = e.Value;
		}
	}
}

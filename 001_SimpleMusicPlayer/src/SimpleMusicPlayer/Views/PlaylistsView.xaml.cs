using SimpleMusicPlayer.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SimpleMusicPlayer.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PlaylistsView : ContentPage
	{
		private ListsViewModel listsVM;
		public PlaylistsView( )
		{
			InitializeComponent();
			// The header row supplies its own back button and title area, so the platform
			// navigation bar is hidden to avoid a second bar.
			NavigationPage.SetHasNavigationBar(this, false);

			// The view model gets this page so it can reach the page itself.
			this.listsVM = new ListsViewModel(this);
			this.BindingContext = listsVM;
		}

		//Navigates to main page.
		async private void Back_Clicked(object sender, System.EventArgs e)
		{
			//Navigates back to the root of the navigation stack.
			await Navigation.PopToRootAsync();
		}
	}
}

/*
 * Code-behind for a content view whose XAML markup is compiled at build time.
 */
using SimpleMusicPlayer.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SimpleMusicPlayer.Views
{	
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SearchListView : ContentView
	{
		public SearchListView ()
		{
			// Builds the controls declared in the markup; they don't exist before this call.
			InitializeComponent ();
		}
	}
}

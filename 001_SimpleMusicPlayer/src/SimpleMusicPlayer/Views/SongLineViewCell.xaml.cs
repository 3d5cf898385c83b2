using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SimpleMusicPlayer.Views
{
	/// <summary>
	/// A song line bound to a SongViewModel: a tap plays it, the context action queues it.
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SongLineViewCell : ViewCell
	{
		public SongLineViewCell ()
		{
			InitializeComponent ();
		}
	}
}

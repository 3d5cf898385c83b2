using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using SimpleMusicPlayer.ViewModels;

namespace SimpleMusicPlayer.Views
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class EditListView : ContentPage
	{
		EditListViewModel editVM;

		public EditListView ()
		{
			InitializeComponent ();

			// The page builds its own view model and makes it the binding context, so the XAML
			// bindings read from this instance.
			editVM = new EditListViewModel();
			BindingContext = editVM;

			NavigationPage.SetHasNavigationBar (this, false);
		}

		async void DoneBt_Clicked(object sender, EventArgs e)
		{
			// Pops every page above the root, not just this one.
			await Navigation.PopToRootAsync ();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing ();
			// Called on every disappearance, including when another page is pushed on top.
			editVM.RemoveListener ();
		}
	}
}

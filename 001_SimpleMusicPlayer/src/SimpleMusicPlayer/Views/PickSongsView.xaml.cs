/*
 * Page for browsing folders and saving picked files, backed by one FolderViewModel shared by
 * bindings and handlers; Cancel pops without saving, Done saves then pops, and back steps up
 * folders before leaving.
 */
using System;
using SimpleMusicPlayer.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SimpleMusicPlayer.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PickSongsView : ContentPage
    {
        FolderViewModel folderVM;
        public PickSongsView()
        {
            InitializeComponent();
            (Application.Current.MainPage as NavigationPage).BarBackgroundColor = (Color)Application.Current.Resources["DarkBackgroundColor"];
            (Application.Current.MainPage as NavigationPage).BarTextColor = (Color)Application.Current.Resources["TextColor"];
            folderVM = new FolderViewModel();
            BindingContext = folderVM;
        }

        async void Cancel_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        async void Done_Clicked(object sender, EventArgs e)
        {
            // Awaiting the save first means it finishes before this page is removed from the
            // navigation stack.
            await folderVM.SaveFilesAsync();
            await Navigation.PopAsync();
        }

        protected override bool OnBackButtonPressed()
        {
            var _backButtonPressed = base.OnBackButtonPressed();
            // Below the top level, returning true consumes the press so the page stays and shows
            // the parent folder; at the top, base's result lets normal back navigation proceed.
            if (folderVM.IsAtToopLevel())
            {
                return _backButtonPressed;
            }
            else
            {
                folderVM.MoveUpOneLevel();
                return true;
            }
        }
    }
}

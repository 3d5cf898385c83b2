/*
 * Gives an Image a bindable Command and a Clicked event. Whatever handles the tap calls
 * SendClicked and SendCommand, and each does only its own part.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace SimpleMusicPlayer.Controls
{
    /// <summary>
    /// Image that takes taps like a button, through its renderer.
    /// </summary>
    public class ImgButton : Image
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ImgButton));

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public event EventHandler Clicked;

        public void SendClicked()
        {
            Clicked?.Invoke(this, EventArgs.Empty);
        }

        public void SendCommand()
        {
            // The command takes no parameter, so CanExecute and Execute both get null. A null
            // Command or a false CanExecute makes the tap do nothing.
            if (Command != null && Command.CanExecute(null))
            {
                Command.Execute(null);
            }
        }
    }
}

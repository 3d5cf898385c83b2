using System;
using Xamarin.Forms;

namespace SimpleMusicPlayer.Controls
{
    /// <summary>
    /// Button drawn as its Source image. The renderer calls SendClicked and SendCommand on one
    /// tap, so each of them does only its own part.
    /// </summary>
    public class ImageButton : Button
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(ImageButton));

        public ImageSource Source
        {
            get { return (ImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        /// <summary>
        /// Hides Button.Clicked, whose SendClicked would also run the Command.
        /// </summary>
        public new event EventHandler Clicked;

        public new void SendClicked()
        {
            Clicked?.Invoke(this, EventArgs.Empty);
        }

        public void SendCommand()
        {
            if (Command != null && Command.CanExecute(CommandParameter))
            {
                Command.Execute(CommandParameter);
            }
        }
    }
}

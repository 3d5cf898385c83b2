using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SimpleMusicPlayer.ViewModels
{
    /// <summary>
    /// Raises PropertyChanged for the bindings of the view models.
    /// </summary>
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

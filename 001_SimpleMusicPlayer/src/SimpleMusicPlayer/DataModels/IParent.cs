/*
 * Receives selection and picking notifications for folder item view models.
 */
using SimpleMusicPlayer.ViewModels;

namespace SimpleMusicPlayer.DataModels
{
    public interface IParent
    {
        void ItemSelected(FolderItemViewModel item);
        void ItemPicked(FolderItemViewModel item);
    }
}

// Stand-in for the MvvmDialogs library (not served by NuGet here): the dialog view-model
// interfaces the program's dialogs implement.
namespace MvvmDialogs.ViewModels
{
    /// <summary>
    /// A view model that the dialog host shows when it is added to the host's collection.
    /// </summary>
    public interface IDialogViewModel
    {
    }

    /// <summary>
    /// A dialog with its own window: modal or not, closed through RequestClose and DialogClosing.
    /// </summary>
    public interface IUserDialogViewModel : IDialogViewModel
    {
        bool IsModal { get; }

        void RequestClose();

        event EventHandler DialogClosing;
    }
}

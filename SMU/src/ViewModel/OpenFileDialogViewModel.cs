using MvvmDialogs.ViewModels;
using System.Collections.Generic;

namespace SMU.ViewModel
{
    /// <summary>
    /// Settings and results of an open-file dialog that is shown by adding it to the dialog list.
    /// </summary>
    public class OpenFileDialogViewModel : IDialogViewModel
    {
        public string FileName { get; set; }
        public string Filter { get; set; }
        public bool Multiselect { get; set; }
        public string Title { get; set; }
        public bool Result { get; set; }

        /// <summary>
        /// Dialog methods for the dialog service.
        /// </summary>
        /// <param name="collection"></param>
        /// <returns>True when the user chose a file, which is then in FileName.</returns>
        public bool Show(IList<IDialogViewModel> collection)
        {
            // The dialog host shows the file dialog while adding, so Result and FileName hold the
            // user's choice when Add returns.
            collection.Add(this);
            return Result;
        }
    }
}

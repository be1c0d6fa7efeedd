/*
 * Plain data holder for a save-file dialog request: the caller fills in the file, filter and
 * directory options. Show adds the request to a dialog collection and returns Result as it stands
 * right after that add, so the outcome depends on whatever handles the collection.
 */
using MvvmDialogs.ViewModels;
using System.Collections.Generic;

namespace SMU.ViewModel
{
    public class SaveFileDialogViewModel : IDialogViewModel
    {
        public string FileName { get; set; }
        public string[] FileNames { get; set; }
        public string Filter { get; set; }
        public string InitialDirectory { get; set; }
        public bool RestoreDirectory { get; set; }
        public string SafeFileName { get; set; }
        public string[] SafeFileNames { get; set; }
        public string Title { get; set; }
        public bool ValidateNames { get; set; }
        public bool Result { get; set; }
        public bool CheckFileExists { get; set; }
        /// <summary>
        /// Dialog methods for the dialog service.
        /// </summary>
        /// <param name="collection"></param>
        /// <returns></returns>
        public bool Show(IList<IDialogViewModel> collection)
        {

            collection.Add(this);
            return Result;

        }
    }
}

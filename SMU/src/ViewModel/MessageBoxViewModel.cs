using System.Windows;
using System.Collections.Generic;
using MvvmDialogs.ViewModels;

namespace SMU.ViewModel
{
    /// <summary>
	/// A simple view-model for a message.
	/// </summary>
	public class MessageBoxViewModel : IDialogViewModel
    {
        /// <summary>
        /// Caption and message start as empty strings, so a box built without arguments shows empty
        /// text, not null.
        /// </summary>
        private string _Caption = "";
        private string _Message = "";
        private MessageBoxButton _Buttons;
        private MessageBoxImage _Image;
        /// <summary>
        /// Result stays MessageBoxResult.None until something sets it.
        /// </summary>
        private MessageBoxResult _Result;

        /// <summary>
        /// Constructor for ViewModel, requires message and caption at creation.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="caption"></param>
        public MessageBoxViewModel(string message = "", string caption = "")
        {
            Message = message;
            Caption = caption;
        }

        /// <summary>
        /// The dialog caption.
        /// </summary>
        public string Caption
        {
            get => _Caption;
            set => _Caption = value;
        }

        /// <summary>
        /// The dialog message.
        /// </summary>
        public string Message
        {
            get => _Message;
            set => _Message = value;
        }

        /// <summary>
        /// The MessageBoxButtons.
        /// </summary>
        public MessageBoxButton Buttons
        {
            get => _Buttons;
            set => _Buttons = value;
        }

        /// <summary>
        /// The MessageBoxImage to show.
        /// </summary>
        public MessageBoxImage Image
        {
            get => this._Image;
            set => this._Image = value;
        }

        /// <summary>
        /// A place to store the dialog result.
        /// </summary>
        public MessageBoxResult Result
        {
            get => _Result;
            set => _Result = value;
        }


        /// <summary>
        /// Dialog methods for the dialog service.
        /// </summary>
        /// <param name="collection"></param>
        /// <returns></returns>
        public MessageBoxResult Show(IList<IDialogViewModel> collection)
        {
            // Result is read straight after the add, so it only holds a user choice if showing the
            // dialog sets it before Add returns.
            collection.Add(this);
            return Result;
        }

    }
}

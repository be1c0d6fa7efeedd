using Instrument;
using MvvmDialogs.ViewModels;
using MvvmHelper;
using SMU.Model;
using System;
using System.Collections.Generic;

namespace SMU.ViewModel
{
    /// <summary>
    /// Dialog with the instrument's own menu (or settings) tree from its description: submenus
    /// and soft keys. The chosen soft key's command, with its parameter, is sent to the SMU, and
    /// each command and reply is added to a log.
    /// </summary>
    public class OtherMenuViewModel : ObservableObject, IUserDialogViewModel
    {
        #region Fields
        private readonly SMUModel smuModel;
        private SoftKey selectedItem;
        private bool commandSelected;
        private string parameter = "";
        private string log = "";
        #endregion

        #region Constructors
        /// <summary>
        /// show picks the tree: the description's Menu or its Settings.
        /// </summary>
        public OtherMenuViewModel(SMUModel smuModel, ShowControls show, bool isModal = true)
        {
            this.smuModel = smuModel;
            IsModal = isModal;
            if (show == ShowControls.Menu)
            {
                Title = "Menu";
                Items = smuModel.InstrumentSettings.Menu;
            }
            else
            {
                Title = "Settings";
                Items = smuModel.InstrumentSettings.Settings;
            }
        }
        #endregion

        #region Properties
        public RelayCommand SendCommand { get { return new RelayCommand(p => Send(), p => CanSend()); } }
        public RelayCommand CloseCommand { get { return new RelayCommand(p => RequestClose()); } }

        public Action<OtherMenuViewModel> OnCloseRequest { get; set; }

        public string Title { get; }

        /// <summary>
        /// The top level of the tree; each submenu lists its children through Children.
        /// </summary>
        public List<SubMenu> Items { get; }

        /// <summary>
        /// The soft key chosen in the tree, or null when a submenu is chosen.
        /// </summary>
        public SoftKey SelectedItem
        {
            get => selectedItem;
            set
            {
                selectedItem = value;
                Parameter = "";
                RaisePropertyChanged(nameof(SelectedItem));
                RaisePropertyChanged(nameof(Examples));
                RaisePropertyChanged(nameof(ParameterVisible));
                RaisePropertyChanged(nameof(OptionsVisible));
            }
        }

        public bool CommandSelected
        {
            get => commandSelected;
            set
            {
                commandSelected = value;
                RaisePropertyChanged(nameof(CommandSelected));
            }
        }

        /// <summary>
        /// The value sent with the command: typed for a number or text, picked from the soft key's
        /// Options for a list.
        /// </summary>
        public string Parameter
        {
            get => parameter;
            set
            {
                parameter = value ?? "";
                RaisePropertyChanged(nameof(Parameter));
            }
        }

        public bool ParameterVisible => SelectedItem != null && SelectedItem.ParameterType != SoftKeyParameterType.None;

        public bool OptionsVisible => SelectedItem != null && SelectedItem.ParameterType == SoftKeyParameterType.List;

        /// <summary>
        /// The chosen soft key's examples: command and description.
        /// </summary>
        public List<Example> Examples => SelectedItem?.ExampleList;

        /// <summary>
        /// The commands sent and the replies read, one a line.
        /// </summary>
        public string Log
        {
            get => log;
            private set
            {
                log = value;
                RaisePropertyChanged(nameof(Log));
            }
        }
        #endregion

        #region Functions
        /// <summary>
        /// A soft key must be chosen, with its parameter when it takes one.
        /// </summary>
        private bool CanSend()
        {
            return CommandSelected && SelectedItem != null &&
                   (SelectedItem.ParameterType == SoftKeyParameterType.None || Parameter.Trim() != "");
        }

        /// <summary>
        /// Builds the command as the soft keys of the front panel do: the description's command
        /// text is a format with the channel first when the key sends the channel, then the
        /// parameter. A query key reads the reply.
        /// </summary>
        private void Send()
        {
            SoftKey key = SelectedItem;
            try
            {
                string command;
                if (key.SendChannel)
                {
                    command = string.Format(key.Command, (int)smuModel.SelectedChannel, Parameter.Trim());
                }
                else
                {
                    command = string.Format(key.Command, Parameter.Trim());
                }
                AddToLog("--> " + command);
                if (key.Query)
                {
                    AddToLog("<-- " + smuModel.SendQueryLocked(command + "\n").Trim());
                }
                else
                {
                    smuModel.SendCommand(command);
                }
            }
            catch (Exception e)
            {
                AddToLog("Error: " + e.Message);
            }
        }

        private void AddToLog(string line)
        {
            Log = Log + line + "\r\n";
        }

        public void Close()
        {
            DialogClosing?.Invoke(this, new EventArgs());
        }

        public void Show(IList<IDialogViewModel> collection)
        {
            collection.Add(this);
        }

        public bool IsModal { get; private set; }

        public virtual void RequestClose()
        {
            if (OnCloseRequest != null)
            {
                OnCloseRequest(this);
            }
            else
            {
                Close();
            }
        }

        public event EventHandler DialogClosing;
        #endregion
    }
}

/*
 * Presents the operating mode of one sequence step and lets the user replace it in three ways: by
 * choosing a mode name, by creating one through a dialog, or by loading a .stp file. It can also
 * save the mode or return it as binary. The constructor maps the step's concrete mode type to a
 * matching mode view model and display name. Every later replacement goes through the Mode setter,
 * which writes the new mode interface back to the step and moves the IsValidChanged subscription
 * to it. The expander state is kept in a field, so each new mode view model opens the same way.
 * Validation adds "Mode>" to the path and defers to the current mode view model.
 */
using Instrument;
using SMU.Model;
using SMU.Model.Sequence;
using SMU.ViewModel.EasySetup;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using MvvmHelper;
using static Utility.DebugQueue;

namespace SMU.ViewModel.Sequence
{
    public class SequenceModeViewModel : ViewModelBase, IDetails
    {
        private ObservableCollection<string> allModes;
        private string currentMode;
        private IManualSetupViewModel modeVM;
        private GenericInstrument settings;
        private SequenceStep step;
        private bool expandersOpen;

        public SequenceModeViewModel(SequenceStep step, GenericInstrument settings, bool expandersOpen)
        {
            this.expandersOpen = expandersOpen;
            this.step = step;
            this.settings = settings;
            string name = "";
            // The step's mode must be one of these nine exact types. The comparison is on the
            // runtime type, so a subclass of one of them matches no branch.
            if (step.Mode.GetType() == typeof(SourceVoltage))
            {
                name = SourceVoltage.Name;
                modeVM = new SourceVoltageViewModel((SourceVoltage)step.Mode);
            }
            else if (step.Mode.GetType() == typeof(SourceCurrent))
            {
                name = SourceCurrent.Name;
                modeVM = new SourceCurrentViewModel((SourceCurrent)step.Mode);
            }
            else if (step.Mode.GetType() == typeof(LoadCurrent))
            {
                name = LoadCurrent.Name;
                modeVM = new LoadCurrentViewModel((LoadCurrent)step.Mode);
            }
            else if (step.Mode.GetType() == typeof(LoadResistance))
            {
                name = LoadResistance.Name;
                modeVM = new LoadResistanceViewModel((LoadResistance)step.Mode);
            }
            else if (step.Mode.GetType() == typeof(LoadPower))
            {
                name = LoadPower.Name;
                modeVM = new LoadPowerViewModel((LoadPower)step.Mode);
            }
            else if (step.Mode.GetType() == typeof(MeasureVoltage))
            {
                name = MeasureVoltage.Name;
                modeVM = new MeasureVoltageViewModel((MeasureVoltage)step.Mode);
            }
            else if (step.Mode.GetType() == typeof(MeasureCurrent))
            {
                name = MeasureCurrent.Name;
                modeVM = new MeasureCurrentViewModel((MeasureCurrent)step.Mode);
            }
            else if (step.Mode.GetType() == typeof(MeasureResistance))
            {
                name = MeasureResistance.Name;
                modeVM = new MeasureResistanceViewModel((MeasureResistance)step.Mode);
            }
            else if (step.Mode.GetType() == typeof(MeasureHighResistance))
            {
                name = MeasureHighResistance.Name;
                modeVM = new MeasureHighResistanceViewModel((MeasureHighResistance)step.Mode);
            }
            AllModes = TopLevelModel.Instance.GetModesList(false);
            // The field is set directly rather than through CurrentMode, whose setter would build
            // a new mode and overwrite the step's. If the name is not in the list, IndexOf returns
            // -1 and the indexer throws.
            currentMode = AllModes[AllModes.IndexOf(name)];
            // modeVM was assigned to the field, not through the Mode setter, so the validation
            // subscription is made here by hand.
            modeVM.IsValidChanged += ViewModel_ValidationDone;
            RaisePropertyChanged("CurrentMode");
            RaisePropertyChanged("HasChanges");
            OpenAllExpanders(expandersOpen);
        }

        public event EventHandler ModeChanged;
        public override void RaiseChangeEvent()
        {
            base.RaiseChangeEvent();
            ModeChanged?.Invoke(this, EventArgs.Empty);
        }

        public override string this[string columnName] => "";

        /// <summary>
        /// Each read of these properties creates a fresh RelayCommand.
        /// </summary>
        public RelayCommand NewCommand { get { return new RelayCommand((p) => OnNewCommand()); } }

        public RelayCommand LoadCommand { get { return new RelayCommand((p) => OnLoadCommand()); } }

        public RelayCommand SaveAsCommand { get { return new RelayCommand((p) => OnSaveAsCommand()); } }

        public ObservableCollection<string> AllModes
        {
            get { return allModes; }
            set
            {
                allModes = value;
                RaisePropertyChanged("AllModes");
            }
        }

        public bool NoModeSelected => Mode == null;

        public string Value => Mode.Value;

        public string Info => "Sequence Step Mode.";

        /// <summary>
        /// Asks the mode model itself whether it has been changed.
        /// </summary>
        public bool HasChanges => Mode.ModeInterface.Changed();

        public IManualSetupViewModel Mode { get => modeVM;
            set
            {
                // Detaching the old view model stops a replaced mode from still forwarding its
                // validation events here.
                if(modeVM != null)
                {
                    modeVM.IsValidChanged -= ViewModel_ValidationDone;
                }
                modeVM = value;
                // Keeps the step's stored mode the same object this view model edits.
                step.Mode = modeVM.ModeInterface;
                modeVM.IsValidChanged += ViewModel_ValidationDone;
                // The new mode view model opens its expanders to match the stored state.
                modeVM.OpenAllExpanders(expandersOpen);
                RaisePropertyChanged("Mode");
                RaisePropertyChanged("HasChanges");
            }
        }

        public string CurrentMode
        {
            get { return currentMode; }
            set
            {
                currentMode = value;
                // Picking a name discards the current mode. A fresh view model is built for that
                // name, given the instrument settings, and announced through ModeChanged.
                Mode = ManualSetupModeViewModel.FromString(value, settings, true);
                Mode.ModeInterface.SetInstrument(settings);
                RaiseChangeEvent();
                RaisePropertyChanged("CurrentMode");
                RaisePropertyChanged("HasChanges");
            }
        }
        private void OnNewCommand()
        {
            New();
        }

        public void New()
        {
            new NewModeViewModel(settings)
            {
                OnOK = (NewModeViewModel sender) =>
                {
                    // The mode made in the dialog is marked unchanged. currentMode is set directly
                    // so the CurrentMode setter does not rebuild the mode again.
                    Mode = sender.GetModeViewModel(true, settings);
                    Mode.ResetHasChanged();
                    currentMode = Mode.ModeInterface.GetName();
                    RaisePropertyChanged("CurrentMode");
                    sender.Close();
                },
                OnCloseRequest = (NewModeViewModel sender) => { sender.Close(); },
            }.Show(MainWindowViewModel.Instance.Dialogs);
        }

        private void OnLoadCommand()
        {
            OpenFileDialogViewModel ofdvm = new OpenFileDialogViewModel
            {
                Title = "Open SMU Setup File ...",
                Filter = "STP Files *.stp|*.stp",
                Multiselect = false

            };

            if (ofdvm.Show(MainWindowViewModel.Instance.Dialogs))
            {
                LoadFile(ofdvm.FileName);
            }
        }

        public void LoadFile(string filename)
        {
            // The same path is read twice: once as raw bytes and once for list data. Errors from
            // these reads are not caught here.
            byte[] data = System.IO.File.ReadAllBytes(filename);
            string description = System.IO.Path.GetFileNameWithoutExtension(filename);
            List<LIST> lists = ListGroup.ReadFromCSV(filename);

            LoadModeBinary(data, lists, description);
        }

        public bool LoadModeBinary(byte[] data, List<LIST> lists, string description)
        {

            IManualSetupViewModel loaded = ModeFileLoader.LoadFile(data, lists, true, 1, settings, true);
            // A null result means no mode could be built from the data. The current mode is then
            // kept, a warning is shown and false is returned.
            if (loaded != null)
            {
                Mode = loaded;
                // Descriptions are cut to at most 8 characters, for example "PowerRampTest"
                // becomes "PowerRam".
                if (description.Length > 8) { description = description.Substring(0, 8); }
                Mode.ModeInterface.Description = description;
                // As in New, the field is set directly so the loaded mode is not replaced by a
                // fresh one.
                currentMode = Mode.ModeInterface.GetName();
                RaisePropertyChanged("CurrentMode");
                return true;
            }
            new MessageBoxViewModel("Error loading file.", "Load File")
            {
                Buttons = MessageBoxButton.OK,
                Image = MessageBoxImage.Warning
            }.Show(MainWindowViewModel.Instance.Dialogs);
            return false;
        }

        private void OnSaveAsCommand()
        {
            SaveFileDialogViewModel sfdvm = new SaveFileDialogViewModel
            {
                Filter = "Mode Files *.stp|*.stp"
            };

            if (sfdvm.Show(MainWindowViewModel.Instance.Dialogs))
            {
                // Save failures are logged with their message and shown in an error box instead of
                // propagating. A direct SaveFile call still lets them propagate.
                try
                {
                    SaveFile(sfdvm.FileName);
                }
                catch (Exception e)
                {
                    Utility.DebugQueue.Instance.Add(DiagDebugType.Information, DiagSource.Main, nameof(OnSaveAsCommand) + ",Mode",
                        "Exception: " + e.Message);
                    new MessageBoxViewModel("Error saving mode to file.", "Save Error") { Buttons = MessageBoxButton.OK, Image = MessageBoxImage.Error }.Show(MainWindowViewModel.Instance.Dialogs);
                }
            }
        }

        public void SaveFile(string filename)
        {
            Helpers.SaveFile(Mode, filename);
        }

        public byte[] GetFileBinary(ref ListGroup lists, ref bool sequence)
        {
            // Both ref arguments are passed straight through, so whatever the mode view model sets
            // in them reaches the caller.
            return Mode.GetBinary(ref lists, ref sequence);
        }

        public bool GetIsValid(ref List<string> ErrorMessages, string path, int number = 0)
        {
            bool valid = true;

            path += "Mode>";

            // Both checks always run because & does not short-circuit, so the mode's own messages
            // are collected under the "Mode>" path.
            return valid & CheckRules(ref ErrorMessages, path) & Mode.GetIsValid(ref ErrorMessages, path, 0);
        }

        public override void OpenAllExpanders(bool open)
        {
            // The state is stored so modes assigned later through the Mode setter open the same
            // way.
            expandersOpen = open;
            modeVM.OpenAllExpanders(open);
        }
    }
}

/*
 * Dialog view model asking whether new data should be analysed, saved, or both, and, when there
 * are many data sets, which one to use. When Remember is on, the analyse and save choices are kept
 * in application settings for the next time the dialog opens. OK either hands the dialog to OnOK
 * or simply closes it, and Cancel hands it to OnCloseRequest or closes it. Choosing a data set is
 * required only when the picker is visible.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MvvmDialogs.ViewModels;
using MvvmHelper;
using SMU.ViewModel.Data;

namespace SMU.ViewModel
{
    public class NewDataViewModel : ObservableObject, IUserDialogViewModel
    {
        private SMUViewModel vm { get; set; }

        public NewDataViewModel(SMUViewModel vm)
        {
            // vm must be set before SelectedDataSetIndex, because that setter reads
            // DataSetsVisible, which goes through vm.
            this.vm = vm;
            // -1 means no data set is chosen.
            SelectedDataSetIndex = -1;
            // The saved choices are restored only when the remember flag was stored as true.
            // Otherwise both choices keep their default of true and Remember stays false.
            if(SMU.Properties.Settings.Default.NewDataRememberOptions)
            {
                AnalyseData = SMU.Properties.Settings.Default.NewDataAnalyse;
                SaveData = SMU.Properties.Settings.Default.NewDataSave;
                Remember = SMU.Properties.Settings.Default.NewDataRememberOptions;
            }
        }

        /// <summary>
        /// The remember flag is always saved, so unticking it stops the next restore. The analyse
        /// and save choices are overwritten only while Remember is on. When no OnOK is set, the
        /// dialog closes and nothing is saved.
        /// </summary>
        public void OKExecute() 
        {
            if(OnOK != null)
            {
                if(Remember)
                {
                    SMU.Properties.Settings.Default.NewDataAnalyse = AnalyseData;
                    SMU.Properties.Settings.Default.NewDataSave = SaveData;
                }
                SMU.Properties.Settings.Default.NewDataRememberOptions = Remember;
                SMU.Properties.Settings.Default.Save();
                OnOK(this);
                
            }
            else
                Close();
        }
        /// <summary>
        /// Example: SaveData false, AnalyseData true, 12 data sets and index -1 gives false until a
        /// set is picked. With 5 data sets the picker is hidden and the result is true.
        /// </summary>
        public bool CanOKExecute()
        {
            return (SaveData || AnalyseData) && (DataSetsVisible == false || (DataSetsVisible == true && selectedDataSetIndex >= 0));
        }
        public RelayCommand OKCommand
        {
            get
            {
                // A new command object is returned on every read; RaiseCanExecuteChanged reaches
                // the one the view holds through the CommandManager.
                return new RelayCommand((p) =>
                {
                    OKExecute();
                },
               (p) => CanOKExecute());
            }
        }

        public void CancelExecute()
        {
            if (OnCloseRequest != null)
                OnCloseRequest(this);
            else
                Close();
        }

        public bool CanCancelExecute()
        {
            return true;
        }

        public RelayCommand CancelCommand
        {
            get
            {
                return new RelayCommand((p) =>
                {
                    CancelExecute();
                },
              (p) => CanCancelExecute());
            }
        }

        public Action<NewDataViewModel> OnOK { get; set; }

        private bool analyseData = true;
        public bool AnalyseData
        {
            get
            {
                return analyseData;
            }
            set
            {
                // DataSetsVisible depends on this flag, so it is re-raised as well.
                analyseData = value;
                RaisePropertyChanged(nameof(AnalyseData));
                RaisePropertyChanged(nameof(DataSetsVisible));
            }
        }
        public string SMUName
        {
            get { return vm.SMUName; }
        }
        public string SMUPort
        {
            get { return vm.PortName; }
        }
        public string SerialNumber
        {
            get { return vm.SerialNumber; }
        }

        private bool saveData = true;
        public bool SaveData
        {
            get
            {
                return saveData;
            }
            set
            {
                saveData = value;
                RaisePropertyChanged(nameof(SaveData));
            }
        }

        private bool remember;
        public bool Remember
        {
            get
            {
                return remember;
            }
            set
            {
                remember = value;
                RaisePropertyChanged(nameof(Remember));
            }
        }

        /// <summary>
        /// The picker appears only when there are at least 10 data sets and analysis is on.
        /// </summary>
        public bool DataSetsVisible
        {
            get
            {
                return vm.SmuDataViewModel.DataSets.Count >= 10 && analyseData;
            }
        }
        public ObservableCollection<DataViewModel> DataSets
        {
            get { return vm.SmuDataViewModel.DataSets; }
        }

        private int selectedDataSetIndex;
        public int SelectedDataSetIndex
        {
            get
            {
                return selectedDataSetIndex;
            }
            set
            {
                selectedDataSetIndex = value;
                RaisePropertyChanged(nameof(DataSetsVisible));
                RaisePropertyChanged(nameof(SelectedDataSetIndex));
                // The new selection may change whether OK is allowed, so the command is asked to
                // re-query CanOKExecute.
                OKCommand.RaiseCanExecuteChanged();
            }
        }

        #region DialogViewModel
        
        public void Close()
        {
            DialogClosing?.Invoke(this, EventArgs.Empty);
        }

        public void Show(IList<IDialogViewModel> collection)
        {
            collection.Add(this);
        }

        /// <summary>
        /// Never assigned here, so the dialog reports false.
        /// </summary>
        public bool IsModal { get; private set; }

        public virtual void RequestClose()
        {
            if (OnCloseRequest != null)
                OnCloseRequest(this);
            else
                Close();
        }

        public event EventHandler DialogClosing;

        public Action<NewDataViewModel> OnCloseRequest { get; set; }

        #endregion
    }
}

using MvvmDialogs.ViewModels;
using MvvmHelper;
using SMU.Model;
using SMU.Properties;
using SMU.ViewModel.Data;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows;

namespace SMU.ViewModel
{
    /// <summary>
    /// The main window's view model: the dialog list the dialog host shows, the two SMU panels and
    /// the shared data and graph area, and the commands of the main menu.
    /// </summary>
    public class MainWindowViewModel : ObservableObject
    {
        #region Fields
        private static MainWindowViewModel instance;

        private bool smu1Visible;
        private bool smu2Visible;
        #endregion

        #region Constructors
        /// <summary>
        /// Must run on the UI thread after the Application exists, because the SMU view models
        /// capture its dispatcher and synchronisation context.
        /// </summary>
        private MainWindowViewModel()
        {
            // The instance and the dialog list exist before the SMU view models are built, so a
            // dialog raised while building them has somewhere to go.
            instance = this;
            Dialogs = new ObservableCollection<IDialogViewModel>();

            DevelopmentTeam = typeof(MainWindowViewModel).Assembly.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company ?? "";

            SmuDataViewModel = new SMUDataViewModel
            {
                Graph1Visible = Settings.Default.Graph1Visible,
                Graph2Visible = Settings.Default.Graph2Visible
            };

            SMU1 = new SMUViewModel("", TopLevelModel.Instance.KnownInstrumentTypes, SmuDataViewModel);
            SMU2 = new SMUViewModel("", TopLevelModel.Instance.KnownInstrumentTypes, SmuDataViewModel);
            // Results read from either SMU are analysed in the shared data area.
            SMU1.NewData += Smu_NewData;
            SMU2.NewData += Smu_NewData;
            // The port list tells the SMUs apart by Id, and the configure-connection dialog lists
            // the instruments it can connect.
            SMU1.SMUModel.Id = 1;
            SMU2.SMUModel.Id = 2;
            TopLevelModel.Instance.Instruments.Add(SMU1.SMUModel);
            TopLevelModel.Instance.Instruments.Add(SMU2.SMUModel);

            SMU1Visible = Settings.Default.SMU1Visible;
            SMU2Visible = Settings.Default.SMU2Visible;

            // The testing screen exists only when the program was started with /DEBUG.
            if (SMUConstants.Debug)
            {
                Testing = new TestingViewModel();
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// The one main view model, built on first use.
        /// </summary>
        public static MainWindowViewModel Instance
        {
            get
            {
                if (instance == null)
                {
                    new MainWindowViewModel();
                }
                return instance;
            }
        }

        /// <summary>
        /// The open dialogs. Adding a dialog view model shows it; the dialog host removes it when
        /// it closes.
        /// </summary>
        public ObservableCollection<IDialogViewModel> Dialogs { get; }

        public SMUDataViewModel SmuDataViewModel { get; }

        public SMUViewModel SMU1 { get; }

        public SMUViewModel SMU2 { get; }

        /// <summary>
        /// The testing screen's view model; null unless started with /DEBUG.
        /// </summary>
        public TestingViewModel Testing { get; }

        public bool TestingVisible => Testing != null;

        public bool SMU1Visible
        {
            get => smu1Visible;
            set
            {
                smu1Visible = value;
                RaisePropertyChanged(nameof(SMU1Visible));
            }
        }

        public bool SMU2Visible
        {
            get => smu2Visible;
            set
            {
                smu2Visible = value;
                RaisePropertyChanged(nameof(SMU2Visible));
            }
        }

        /// <summary>
        /// The makers' credit shown in the about box: the company named in the program's assembly.
        /// </summary>
        public string DevelopmentTeam { get; }
        #endregion

        #region Commands
        public RelayCommand AboutCommand { get { return new RelayCommand(p => AboutBoxViewModel.NewAboutBox(this)); } }

        public RelayCommand OptionsCommand { get { return new RelayCommand(p => OptionsViewModel.NewOptions(this)); } }

        public RelayCommand ConfigureConnectionCommand { get { return new RelayCommand(p => OnConfigureConnection()); } }

        public RelayCommand ExitCommand { get { return new RelayCommand(p => Exit()); } }
        #endregion

        #region Functions
        private void Smu_NewData(object sender, NewDataEventArgs e)
        {
            // The data's OverWriteIndex decides whether it replaces a data set or is added.
            SmuDataViewModel.AddDataSet(e.Data, true, e.Name);
        }

        private void OnConfigureConnection()
        {
            new ConfigureConnectionViewModel(SmuDataViewModel)
            {
                OnCloseRequest = sender => sender.Close()
            }.Show(Dialogs);
        }

        /// <summary>
        /// Disconnects both SMUs, keeps which panels and graphs are shown and ends the program.
        /// </summary>
        private void Exit()
        {
            SMU1.DisconnectExecute(false);
            SMU2.DisconnectExecute(false);
            try
            {
                Settings.Default.SMU1Visible = SMU1Visible;
                Settings.Default.SMU2Visible = SMU2Visible;
                Settings.Default.Graph1Visible = SmuDataViewModel.Graph1Visible;
                Settings.Default.Graph2Visible = SmuDataViewModel.Graph2Visible;
                Settings.Default.Save();
            }
            finally
            {
                Application.Current.Shutdown();
            }
        }
        #endregion
    }
}

/*
 * View model for an About dialog shown through MvvmDialogs. The static NewAboutBox reads the entry
 * assembly version, the OS description and the .NET versions, fills the bindable text properties,
 * wires three callbacks, and adds the instance to the main view model's dialog collection. The OK
 * and Generate Report commands call Ok and GenerateReport, which invoke those callbacks. Ok and
 * RequestClose fall back to Close when their callback is unset. Close raises DialogClosing for any
 * listener.
 */
using System;
using System.Windows;

using MvvmDialogs.ViewModels;

using MvvmHelper;

namespace SMU.ViewModel
{
    #region AboutBoxViewModel
    /// <summary>
    /// This class contains properties that a View can data bind to.
    /// </summary>
    public class AboutBoxViewModel : ObservableObject, IUserDialogViewModel
    {
        #region Constructor

        /// <summary>
        /// The IsModal setter is private, so modality can only be set here or from inside this
        /// class.
        /// </summary>
        public AboutBoxViewModel(bool isModal = true)
        {
            this.IsModal = isModal;
        }

        #endregion

        #region Commands
        public RelayCommand OkCommand
        {
            get
            {
                // A new RelayCommand is built on every get. Its parameter p is ignored.
                return new RelayCommand(p => this.Ok());
            }
        }

        public RelayCommand GenerateReportCommand
        {
            get
            {
                return new RelayCommand(p => this.GenerateReport());
            }
        }

        #endregion // Commands

        #region Private Members
        private string programName;
        private string version;
        private string platform;
        private string aboutTitle;
        private string developmentTeam;

        #endregion //Private Members

        #region Public Members
        /// <summary>
        /// Each callback receives this instance. If a callback is null, Ok and RequestClose call
        /// Close instead, and GenerateReport does nothing.
        /// </summary>
        public Action<AboutBoxViewModel> OnOK { get; set; }
        public Action<AboutBoxViewModel> OnCloseRequest { get; set; }
        public Action<AboutBoxViewModel> OnGenerateReport { get; set; }

        public string GenerateReportTitle
        {
            get
            {
                return "Generate Report";
            }
        }

        public string ProgramName
        {
            get
            {
                return this.programName;
            }
            set
            {
                this.programName = value;
                // The string must match the property name exactly, or bound controls will not
                // refresh.
                this.RaisePropertyChanged("ProgramName");
            }
        }

        public string Version
        {
            get
            {
                return this.version;
            }
            set
            {
                this.version = value;
                this.RaisePropertyChanged("Version");
            }
        }
        public string Platform
        {
            get
            {
                return this.platform;
            }
            set
            {
                this.platform = value;
                this.RaisePropertyChanged("Platform");
            }
        }

        public string AboutTitle
        {
            get
            {
                return this.aboutTitle;
            }
            set
            {
                this.aboutTitle = value;
                this.RaisePropertyChanged("AboutTitle");
            }
        }

        public string DevelopmentTeam
        {
            get
            {
                return this.developmentTeam;
            }
            set
            {
                this.developmentTeam = value;
                this.RaisePropertyChanged("DevelopmentTeam");
            }
        }

        public static void NewAboutBox(MainWindowViewModel mainVM)
        {
            var assemblyVer = System.Reflection.Assembly.GetEntryAssembly().
                               GetName().Version;
            // This builds multi-line text: "OS: " plus the OS description, a line reading ".Net
            // Versions", then whatever GetNetCoreVersions returns.
            string platform = "OS: " + System.Runtime.InteropServices.RuntimeInformation.OSDescription;
            platform += "\n.Net Versions\n";
            platform += Utility.HardwareDetails.GetNetCoreVersions();

            // The object initializer can assign IsModal despite its private setter because the
            // code runs inside the class.
            var ab = new AboutBoxViewModel()
            {
                IsModal = true,
                ProgramName = "Test Bridge SMU",
                AboutTitle = "About Test Bridge SMU",
                Version = $"{assemblyVer.Major}.{assemblyVer.Minor}.{assemblyVer.Build}",
                Platform = platform,
                DevelopmentTeam = mainVM.DevelopmentTeam,
                OnOK = (AboutBoxViewModel sender) =>
                {
                    // OK and a close request behave the same way here: both simply close the
                    // dialog.
                    sender.Close();
                },
                OnCloseRequest = (AboutBoxViewModel sender) =>
                {
                    sender.Close();
                },
                OnGenerateReport = (AboutBoxViewModel sender) =>
                {
                    // The lambda captures mainVM, so the report dialog is added to the same dialog
                    // collection. The About box itself is not closed.
                    ReportLogHelpers.ReportIssueViewModel.ReportIssue(mainVM.Dialogs);
                }
            };
            // Show only adds this instance to the collection. Nothing else in this method opens a
            // window.
            ab.Show(mainVM.Dialogs);
        }

        protected virtual void Ok()
        {
            if (OnOK != null)
                OnOK(this);
            else
                Close();
        }

        protected virtual void GenerateReport()
        {
            if (OnGenerateReport != null)
                OnGenerateReport(this);
        }

        #endregion //Public Members

        #region View interface members

        public void Close()
        {
            // The null-conditional call means closing with no DialogClosing subscriber is silently
            // a no-op.
            this.DialogClosing?.Invoke(this, new EventArgs());
        }

        //Inherited using type IUserDialogViewModel - show the dialog as a mode window.  Bring the main window in as a parent.
        //https://github.com/FantasticFiasco/mvvm-dialogs/wiki/Getting-Started#viewmodel-first-approach-for-user-defined-windows-and-custom-dialogs
        public void Show(System.Collections.Generic.IList<IDialogViewModel> collection)
        {
            // The collection must be non-null. The same instance can be added twice if Show is
            // called again.
            collection.Add(this);
        }

        public void ShowEasterEgg()
        {
            // Passes only the DevelopmentTeam text to the easter egg view model.
            EasterEggViewModel.NewEasterEgg(this.DevelopmentTeam);
        }

        #endregion //View interface

        /// <summary>
        /// Indicates if the dialog will be shown modally (IUserDialogViewModel only)
        /// </summary>
        public bool IsModal
        {
            get;
            private set;
        }

        /// <summary>
        /// Requests the receiver to close itself.
        /// </summary>
        public virtual void RequestClose()
        {
            // Gives the owner's callback a chance to handle closing. With no callback set, the
            // dialog just closes.
            if (OnCloseRequest != null)
                OnCloseRequest(this);
            else
                Close();
        }

        public event EventHandler DialogClosing;
    }
    #endregion // AboutBoxViewModel
}

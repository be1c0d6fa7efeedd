/*
 * Binds a WPF UI to a single SMU instrument held in an SMUModel. It also owns the editable mode or
 * sequence view model (Mode) that the model sends to or loads from the instrument. Property
 * changes from the model and from the top-level model become PropertyChanged notifications and
 * command refreshes, so bound controls re-read live values such as readings, limits and status
 * flags. Two BackgroundWorkers do the slow transfers: one applies the edited mode through
 * SMUModel.SendBinary, and the other reads measured points back. Each worker uses a
 * progress-report protocol in which 0 means started, 100 means finished and other values are
 * percentages. Port selection goes through SelectedPortIndex, HandleSelected and the SelectedPort
 * setter, which disconnects the old port, claims the new one and connects. Loading, saving and
 * validating the mode run through the command handlers near the end of the class.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Instrument;
using MahApps.Metro.Controls;
using MvvmHelper;
using SMU.Model;
using SMU.Model.Sequence;
using SMU.ViewModel.Data;
using SMU.ViewModel.EasySetup;
using SMU.ViewModel.Sequence;
using Utility;
using static Utility.DebugQueue;

namespace SMU.ViewModel
{
    /// <summary>
    /// Editor view model for one SMU. Every SMU call goes through the model assigned to SMUModel,
    /// so swapping that model also moves all event subscriptions.
    /// </summary>
    public class SMUViewModel  : ViewModelBase, IEditorInterface
    {
        /// <summary>
        /// Captured from the creating thread at construction. SmuModel_NewData posts to it so that
        /// OnReadResults, which opens a dialog, runs on that thread rather than on the model's
        /// event thread.
        /// </summary>
        private readonly SynchronizationContext _syncContext;
        /// <summary>
        /// Placeholder entry named "None" with no instrument type. PortNames always puts it first,
        /// so list index 0 never refers to a real port.
        /// </summary>
        private readonly PortInterfaceBase disconnectedPort;
        /// <summary>
        /// Backing field; assign through the SMUModel property so the NewData, PropertyChanged and
        /// IsValidChanged handlers are moved to the new model.
        /// </summary>
        private SMUModel smuModel;

        /// <summary>
        /// Shared singleton; its FlagPortsUpdated and ConfigUpdated notifications are handled in
        /// MainModel_PropertyChanged.
        /// </summary>
        private readonly TopLevelModel mainModel;

        private int selectedModeIndex = -1;
        private string portName;
        private ObservableCollection<string> allModes;
        private ObservableCollection<string> allModesWithSequence;
        private ObservableCollection<CHNL_MODE> allModesWithSequenceEnum;
        /// <summary>
        /// Backing field for Mode. The setter also wires SMUModel.Mode to this view model's
        /// ModeInterface, so both always describe the same mode.
        /// </summary>
        private IManualSetupViewModel mode;

        /// <summary>
        /// Port currently held by this view model. It starts as an empty PortInterfaceBase, whose
        /// InstType is checked before any disconnect is attempted.
        /// </summary>
        private PortInterfaceBase selectedPort;
        /// <summary>
        /// String form of the current mode. Several loaders write it directly instead of using the
        /// CurrentMode setter, which avoids building a second mode view model from the string.
        /// </summary>
        private string currentMode;
        /// <summary>
        /// Copied from the NewData dialog before a read starts; read when the finished points
        /// arrive, to decide whether NewData is raised.
        /// </summary>
        private bool readerAnalyseResults;

        private int readerOverWriteDataSetIndex;
        /// <summary>
        /// Counter appended to each dataset name raised through NewData. It starts at 0 and is
        /// incremented after every event.
        /// </summary>
        private int dataSetNumber;

        /// <summary>
        /// Runs ResultsReaderWorker_DoWork. Its IsBusy flag gates both ReadResults and
        /// CanReadResults, so only one read runs at a time.
        /// </summary>
        private readonly BackgroundWorker resultsReaderWorker;
        private readonly BackgroundWorker applyWorker;

        /// <summary>
        /// Set when the reader reports progress 0 with a DateTime. It is subtracted from the later
        /// 100-with-DateTime report to log how long the download took.
        /// </summary>
        private DateTime resultsReadStart = DateTime.Now;

        public delegate void NewDataEventHandler(object sender, NewDataEventArgs data);
        private SMUDataViewModel smuDataViewModel;
        private bool expandersOpen;
        private bool showApplyWarning;
        private bool applyProgressVisible;
        private int applyProgress;

        /// <summary>
        /// Creates a model from the instrument settings list and connects to PortName at once.
        /// Connect runs before either BackgroundWorker is created, so anything it triggers must not
        /// depend on the workers yet.
        /// </summary>
        public SMUViewModel(String PortName, ObservableCollection<GenericInstrument> allSettings, SMUDataViewModel smuDataViewModel)
        {
            disconnectedPort = new PortInterfaceBase() { InstName = "None", InstType = InstrumentType.None };
            this.smuDataViewModel = smuDataViewModel;
            mainModel = TopLevelModel.Instance;
            mainModel.PropertyChanged += MainModel_PropertyChanged;
            _syncContext = SynchronizationContext.Current;
            SMUModel = new SMUModel(allSettings);
            SMUName = "None";
            selectedPort = new PortInterfaceBase();

            // An empty PortName makes Connect do nothing. Otherwise it connects and loads the
            // active mode or sequence from the instrument.
            Connect(PortName);
            

            resultsReaderWorker = new BackgroundWorker();
            resultsReaderWorker.DoWork += ResultsReaderWorker_DoWork;
            resultsReaderWorker.ProgressChanged += ResultsReaderWorker_ProgressChanged;
            resultsReaderWorker.WorkerReportsProgress = true;
            ReaderProgress = 0;
            ReaderProgressVisible = false;

            applyWorker = new BackgroundWorker();
            applyWorker.DoWork += ApplyWorker_DoWork;
            applyWorker.ProgressChanged += ApplyWorker_ProgressChanged;
            applyWorker.WorkerReportsProgress = true;
            ApplyProgressVisible = false;

            BuildModesList();
            RaisePropertyChanged("HasChanges");
            RaisePropertyChanged("ReaderProgressVisible");
            RaisePropertyChanged("CommsError");

            SelectedChannel = ChannelNumber.Channel1;

            ValidationErrorMessage = "";

            // Queued at ApplicationIdle priority, so it runs after pending layout and binding
            // work. It clears the port index and disconnects with a command refresh, which also
            // closes any connection opened above.
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => { SelectedPortIndex = -1; DisconnectExecute(true); }), DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// Wraps an existing model instead of creating one. Otherwise it follows the first
        /// constructor, without the immediate Connect.
        /// </summary>
        public SMUViewModel(SMUModel model, SMUDataViewModel smuDataViewModel)
        {
            disconnectedPort = new PortInterfaceBase() { InstName = "None", InstType = InstrumentType.None };
            this.smuDataViewModel = smuDataViewModel;
            mainModel = TopLevelModel.Instance;
            mainModel.PropertyChanged += MainModel_PropertyChanged;
            _syncContext = SynchronizationContext.Current;
            SMUModel = model;
            SMUName = "None";
            selectedPort = new PortInterfaceBase();

            resultsReaderWorker = new BackgroundWorker();
            resultsReaderWorker.DoWork += ResultsReaderWorker_DoWork;
            resultsReaderWorker.ProgressChanged += ResultsReaderWorker_ProgressChanged;
            resultsReaderWorker.WorkerReportsProgress = true;
            ReaderProgress = 0;
            ReaderProgressVisible = false;

            applyWorker = new BackgroundWorker();
            applyWorker.DoWork += ApplyWorker_DoWork;
            applyWorker.ProgressChanged += ApplyWorker_ProgressChanged;
            applyWorker.WorkerReportsProgress = true;
            ApplyProgressVisible = false;

            // Fills the three mode lists and resets currentMode to an empty string.
            BuildModesList();
            RaisePropertyChanged("HasChanges");
            RaisePropertyChanged("ReaderProgressVisible");
            RaisePropertyChanged("CommsError");

            SelectedChannel = ChannelNumber.Channel1;

            ValidationErrorMessage = "";

            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => { SelectedPortIndex = -1; DisconnectExecute(true); }), DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// Takes no data view model and sets no ValidationErrorMessage. Unlike the other two
        /// constructors, it queues no deferred disconnect.
        /// </summary>
        public SMUViewModel(ObservableCollection<GenericInstrument> allSettings)
        {
            disconnectedPort = new PortInterfaceBase() { InstName = "None", InstType = InstrumentType.None };
            
            mainModel = TopLevelModel.Instance;
            mainModel.PropertyChanged += MainModel_PropertyChanged;
            _syncContext = SynchronizationContext.Current;
            SMUModel = new SMUModel(allSettings);
            SMUName = "None";
            selectedPort = new PortInterfaceBase();


            resultsReaderWorker = new BackgroundWorker();
            resultsReaderWorker.DoWork += ResultsReaderWorker_DoWork;
            resultsReaderWorker.ProgressChanged += ResultsReaderWorker_ProgressChanged;
            resultsReaderWorker.WorkerReportsProgress = true;
            ReaderProgress = 0;
            ReaderProgressVisible = false;

            applyWorker = new BackgroundWorker();
            applyWorker.DoWork += ApplyWorker_DoWork;
            applyWorker.ProgressChanged += ApplyWorker_ProgressChanged;
            applyWorker.WorkerReportsProgress = true;
            ApplyProgressVisible = false;

            BuildModesList();
            RaisePropertyChanged("HasChanges");
            RaisePropertyChanged("ReaderProgressVisible");
            RaisePropertyChanged("CommsError");

            SelectedChannel = ChannelNumber.Channel1;
        }

        #region Model Events

        /// <summary>
        /// FlagPortsUpdated only refreshes the port list bindings. ConfigUpdated reloads the mode
        /// from the instrument and refreshes everything, but only when the model has an instrument
        /// type other than None.
        /// </summary>
        private void MainModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "FlagPortsUpdated":
                    {
                        RaisePropertyChanged("PortNames");
                        RaisePropertyChanged("SelectedPort");
                        RaisePropertyChanged("SMUName");
                        break;
                    }
                case "ConfigUpdated":
                    {
                        if (smuModel.Type != InstrumentType.None)
                        {
                            // The port name is taken back from the model first, so the display
                            // matches the port that the reload uses.
                            PortName = smuModel.Port;
                            LoadFromSMU();
                            RefreshCommands();
                            UpdateOnConnection();
                            UpdateDisplay();
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Keeps SMUName in step when the held port's instrument name changes, for example after a
        /// rename.
        /// </summary>
        private void SelectedPort_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "InstName")
            {
                SMUName = SelectedPort.InstName;
                RaisePropertyChanged("SMUName");
            }
        }

        /// <summary>
        /// Raised by the mode view model when its validity changes. It recomputes
        /// ValidationErrorMessage and the apply and save command states.
        /// </summary>
        private void OnIsValidChanged(object sender, ViewModelUIValidationEventArgs data)
        {
            UpdateValidCommands();
        }
        private void SmuModel_IsValidChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Fired by the model when new measurement data is waiting. It opens the read-results
        /// dialog instead of reading the data automatically.
        /// </summary>
        private void SmuModel_NewData(object sender, EventArgs e)
        {
			// Only done while a WPF Application exists; posting through the captured context moves
			// the dialog onto the creating thread.
			if (Application.Current != null)
			{
				//recieved on a non-UI thread
				_syncContext.Post(o => OnReadResults(), null);
			}
        }

        /// <summary>
        /// Fired when the mode changes 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnModeChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged("HasChanges");
        }

        public event EventHandler ModeChanged;
        /// <summary>
        /// Notifies ModeChanged listeners and refreshes Name, which reads
        /// Mode.ModeInterface.Description.
        /// </summary>
        public override void RaiseChangeEvent()
        {
            ModeChanged?.Invoke(this, EventArgs.Empty);
            RaisePropertyChanged("Name");
        }

        public event NewDataEventHandler NewData;
        /// <summary>
        /// Names each dataset from the serial number and a running count. For example, with serial
        /// "1234" the first set is "SMU1234-0" and the next is "SMU1234-1".
        /// </summary>
        internal void RaiseNewDataEvent(SMUDataPoints data)
        {
            NewData?.Invoke(this, new NewDataEventArgs(data, $"SMU{SMUModel.SerialNumber}-{dataSetNumber}"));
            dataSetNumber++;
        }

        /// <summary>
        /// Mode property changed
        /// </summary>
        private void Mode_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged("HasChanges");
        }

        #endregion

        #region Background Worker Functions

        /// <summary>
        /// The reader progress has changed. This is used for progress report for MOST long tasks in the SMU.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ProgressChangedEventArgs"/> instance containing the event data.</param>
        private void ResultsReaderWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.ProgressPercentage == 100) //done
            {
                ReaderProgressVisible = false;
                if (e.UserState != null)
                {
                    // Exact type comparison, so only an SMUDataPoints instance, not a subtype, is
                    // written and analysed.
                    if (e.UserState.GetType() == typeof(SMUDataPoints)) //data read
                    {
                        SMUDataPoints pts = (SMUDataPoints)e.UserState;
                        
                        //write data
                        if (pts.Filename != "")
                        {
                            string delimiter;
                            // The extension is compared in upper case, so ".csv" and ".CSV" both
                            // match. For example, "run.tsv" gets a tab and "run.dat" falls to the
                            // comma default.
                            switch (Path.GetExtension(pts.Filename).ToUpperInvariant())
                            {
                                case ".CSV": //use comma as delimiter.
                                    delimiter = ",";
                                    break;
                                case ".TXT": //use tab as delimiter. 
                                    delimiter = "\t";
                                    break;
                                case ".TSV": //use tab as delimiter.
                                    delimiter = "\t";
                                    break;
                                default:
                                    delimiter = ",";
                                    break;
                            }
                            WriteData(pts, delimiter);
                        }

                        //analyse
                        if (ReaderAnalyseResults)
                        {
                            // Tells the receiving data view models which existing dataset these
                            // points should overwrite, as chosen in the NewData dialog.
                            pts.OverWriteIndex = ReaderOverWriteDataSetIndex;
                            //give to view models
                            RaiseNewDataEvent(pts);
                        }
                    }

                    // The second 100 report carries the end time. Because it is sent after the
                    // points, the elapsed time includes reading, not writing or analysis.
                    if (e.UserState.GetType() == typeof(DateTime)) //data read
                    {
                        Console.WriteLine($"Data Read Time from SMU:{(((DateTime) e.UserState) - resultsReadStart)}");
                    }
                }
            }
            else if (e.ProgressPercentage == 0)
            {
                ReaderProgressVisible = true;
                if (e.UserState != null)
                {
                    if (e.UserState.GetType() == typeof(DateTime)) //data read
                    {
                        resultsReadStart = (DateTime)e.UserState;
                    }
                }
            }
            else
            {
                ReaderProgressVisible = true;
                ReaderProgress = e.ProgressPercentage;
            }
            RaisePropertyChanged("ReaderProgress");
            RaisePropertyChanged("ReaderProgressVisible");
        }

        /// <summary>
        /// The background thread to read the results. reportProgress(100) signals a finish, reportProgress(0) ...
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DoWorkEventArgs"/> instance containing the event data.</param>
        private void ResultsReaderWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker b = (BackgroundWorker)sender;
            string filename = (string) e.Argument;

            // Must come first so ProgressChanged records the start time before any intermediate
            // reports.
            b.ReportProgress(0, DateTime.Now);

            ResultsReader r = new ResultsReader(SMUModel, b);
            // A null result means no points were read. It is reported as a string payload that
            // ProgressChanged ignores apart from hiding the bar.
            SMUDataPoints points=r.Read(true);
            if (points != null)
            {
                points.Filename = filename;
                b.ReportProgress(100, points);
                b.ReportProgress(100, DateTime.Now);
            }
            else
            {
                b.ReportProgress(100, "No Data");
            }
        }

        /// <summary>
        /// Inform sthat the progress has changed for applying a mode or sequence. 100 = finished.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ProgressChangedEventArgs"/> instance containing the event data.</param>
        private void ApplyWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.ProgressPercentage == 100) //done
            {
                ApplyProgressVisible = false;
                // Re-reads the instrument state so the live mode and readings shown reflect what
                // was just sent.
                SMUModel.CheckInstrument(); //trigger live update
                RaisePropertyChanged("SelectedLiveMode");
                // SendBinary's failure codes are below 1.
                if (e.UserState is int result && result < 1)
                {
                    new MessageBoxViewModel("Error sending mode or sequence to SMU.", "Apply Error") { Buttons = MessageBoxButton.OK, Image = MessageBoxImage.Error }.Show(MainWindowViewModel.Instance.Dialogs);
                }
            }
            else if (e.ProgressPercentage == 0)
            {
                ApplyProgressVisible = true;
                // The change flag is cleared when sending starts, before the send result is known.
                // HasChanges is therefore false during and after the apply.
                Mode.ResetHasChanged();
                RaisePropertyChanged("HasChanges");
            }
            else
            {
                ApplyProgressVisible = true;
                ApplyProgress = e.ProgressPercentage;
            }

            RaisePropertyChanged("ReaderProgress");
            RaisePropertyChanged("ReaderProgressVisible");
        }

        /// <summary>
        /// The apply worker do. Apply the mode or sequence, reporting progress as it goes. 100 = finish.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DoWorkEventArgs"/> instance containing the event data.</param>
        private void ApplyWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker b = (BackgroundWorker) sender;
            Thread.Sleep(1000); //give the task a moment to start
            if (CanApplyFunc())
            {
                b.ReportProgress(0);

                // SendBinary receives the worker so it can report intermediate percentages. Its
                // return value is passed on with the 100 report for the failure check.
                int result = SMUModel.SendBinary(b);

                b.ReportProgress(100, result);
            }
        }

        #endregion

        #region SMU Process

        /// <summary>
        /// SMUs the model property changed. Primarily to respond to Model.Connect and Model.InstrumentChanged
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void SmuModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "SelectedPortIndex":
                {
                    RaisePropertyChanged("SelectedPortIndex");
                    break;
                }
                case "Sequence":
                {
                    RaisePropertyChanged("SequenceEnabled");
                    break;
                }
                case "IsConnected":
                    {
                        RaisePropertyChanged("ModelsVisible");
                        RaisePropertyChanged("ReadResultsToolTip");
                        // Connection details are refreshed only on connect; disconnecting just
                        // updates model visibility and the read tooltip.
                        if (SMUModel.IsConnected)
                            UpdateOnConnection();
                        break;
                    }
                case "DataWaiting":
                {
                    RaisePropertyChanged("ReadResultsToolTip");
                    break;
                }
                case "ValidationRequired":
                case "InstrumentSettings":
                    {
                    // These notifications can arrive off the UI thread. Dispatcher.Invoke runs the
                    // validation synchronously on the UI thread before the model continues.
                    if (Application.Current != null)
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() => { UpdateValidCommands(); }));
                    }
                    else
                    {
                        UpdateValidCommands();
                    }
                    break;
                }
                // Periodic readback notification; only the live readings and status flags are
                // refreshed, not the whole display.
                case "Tick":
                    {
                        UpdateReadings();
                        break;
                    }
                case "UpdateSelected":
                    {
                        UpdateDisplay();
                        break;
                    }
                case "CheckState":
                {
                    // The model asks for a state check and this calls back into CheckInstrument on
                    // the same model.
                    smuModel.CheckInstrument();
                    break;
                }
                case "CommsError":
                    {
                        RaisePropertyChanged("CommsError");
                        break;
                    }
                case "IsRunning":
                    {
                        // Run/stop command states are refreshed on the UI dispatcher. With no
                        // Application, nothing is refreshed.
                        if (Application.Current != null)
                        {
                            Application.Current.Dispatcher.Invoke(RefreshRunStopCommands);
                        }
                        break;
                    }
                // The buffer count affects the percentage, tooltip, warning and DataWaiting
                // bindings together.
                case "BufferCount":
                    {
                        RaisePropertyChanged("BufferStatus");
                        RaisePropertyChanged("BufferStatusTip");
                        RaisePropertyChanged("BufferStatusWarning");
                        RaisePropertyChanged("DataWaiting");
                        break;
                    }
                default:
                {
                    RaiseChangeEvent();
                    RaisePropertyChanged("HasChanges");
                    break;
                }

            }
        }

        #endregion

        #region Validation

        /// <summary>
        /// An error string. In this case, is always empty.
        /// </summary>
        /// <value>The <see cref="System.String"/>.</value>
        /// <param name="columnName">Name of the column.</param>
        /// <returns>System.String.</returns>
        public override string this[string columnName] => "";

        #endregion
           #region Properties
        /// <summary>
        /// The instrument model picker is shown only while disconnected; while connected the model
        /// comes from the port.
        /// </summary>
        public bool ModelsVisible => !SMUModel.IsConnected;

        public ObservableCollection<GenericInstrument> Models => SMUModel.AllInstrumentSettings;

        /// <summary>
        /// Gets or sets the selected model.
        /// </summary>
        /// <value>The selected model.</value>
        public GenericInstrument SelectedModel
        {
            get => SMUModel.InstrumentSettings;

            // SetInstrument returns a description of any settings it had to adjust for the new
            // instrument. A non-empty result is shown to the user before the property change is
            // raised.
            set
            {
                var s = SMUModel.SetInstrument(value);
                if (s!="")
                {
                    s = "The following changes where made while changing the instrument:\r\n" + s;
                    new MessageBoxViewModel(s, "Change Model") { Buttons = MessageBoxButton.OK, Image = MessageBoxImage.Information }.Show(MainWindowViewModel.Instance.Dialogs);
                }
                RaisePropertyChanged("SelectedModel");
            }
        }

        /// <summary>
        /// Stores the state and pushes it to the data view model and to the current mode. A mode
        /// set later copies it through the Mode setter.
        /// </summary>
        public bool ExpandersOpen
        {
            get => expandersOpen;
            set
            {
                expandersOpen = value;
                OpenAllExpanders(value);
                RaisePropertyChanged("ExpandersOpen");
            }
        }

        public string SoftKey1Label => SMUModel.InstrumentSettings.SoftKeyOne.Label;
        public string SoftKey1Unit => SMUModel.InstrumentSettings.SoftKeyOne.UnitsLabel;

        public string SoftKey2Label => SMUModel.InstrumentSettings.SoftKeyTwo.Label;
        public string SoftKey2Unit => SMUModel.InstrumentSettings.SoftKeyTwo.UnitsLabel;

        /// <summary>
        /// Each read queries the model for the selected channel, so the value follows channel
        /// changes. Setting it also refreshes the formatted SelectedSource text.
        /// </summary>
        public double SourceSet
        {
            get => SMUModel.QueryLevel((int)SelectedChannel);

            set
            {
                SMUModel.SetLevel((int)SelectedChannel, value);
                RaisePropertyChanged("SourceSet");
                RaisePropertyChanged("SelectedSource");
            }
        }

        /// <summary>
        /// Same pattern as SourceSet, for the limit value and the formatted SelectedLimit text.
        /// </summary>
        public double LimitSet
        {
            get => SMUModel.QueryLimit((int)SelectedChannel);

            set
            {
                SMUModel.SetLimit((int)SelectedChannel, value);
                RaisePropertyChanged("LimitSet");
                RaisePropertyChanged("SelectedLimit");
            }
        }

        private double SourceIncrement { get; set; }
        private double LimitIncrement { get; set; }


        public SMUDataViewModel SmuDataViewModel => smuDataViewModel;

        public bool ShowApplyWarning
        {
            get => showApplyWarning;
            set
            {
                showApplyWarning = value;
                RaisePropertyChanged("ShowApplyWarning");
            }
        }

        public bool DataWaiting => SMUModel.DataWaiting;


        /// <summary>
        /// Buffer fill as a whole percentage, truncated by the int cast. For example, 4500 of 5000
        /// points gives 90, and 4499 gives 89.
        /// </summary>
        public int BufferStatus => (int)(((double)smuModel.BufferCount / SMUModel.InstrumentSettings.Limits.BufferSize)*100.0);
        public int BufferCount => smuModel.BufferCount;

        public string BufferStatusTip => $"Points {smuModel.BufferCount} of {SMUModel.InstrumentSettings.Limits.BufferSize}";
        /// <summary>
        /// Turns on at 90 percent. With a 5000-point buffer that is 4500 points or more.
        /// </summary>
        public bool BufferStatusWarning => BufferStatus >= 90;

        /// <summary>
        /// Set by GetIsValid to the joined validation errors, or to an empty string when there are
        /// none.
        /// </summary>
        public string ValidationErrorMessage { get; set; }
        public bool ValidationErrorMessageVisible => ValidationErrorMessage != "";


        /// <summary>
        /// Builds one line per blocking reason, each ending in CRLF. Trim then removes the final
        /// line break. For example, with no changes and no connection the tooltip reads "Send the
        /// mode or sequence to SMU.", "No changes to send." and "No SMU Connected." on three lines.
        /// </summary>
        public string ApplyToolTip
        {
            get
            {
                string s = "Send the mode or sequence to SMU.\r\n";
                if (!HasChanges)
                {
                    s = s + "No changes to send.\r\n";
                }
                if (!IsConnected)
                {
                    s = s + "No SMU Connected.\r\n";
                }
                if (ValidationErrorMessage != "")
                {
                    s = s + "Error(s):\r\n" + ValidationErrorMessage;
                }
                if (ShowApplyWarning)
                {
                    // Uses the same 100000 list-point threshold that GetIsValid applies for
                    // Ethernet connections.
                    s += "Total list points >100k. Transfer to SMU may not be possible.";
                }
                return s.Trim();
            }
        }

        public string CancelToolTip
        {
            get
            {
                string s = "Reload mode or sequence from the SMU.\r\n";
                if (!IsConnected)
                {
                    s = s + "No SMU Connected.\r\n";
                }
                return s.Trim();
            }
        }

        /// <summary>
        /// Shows "SMU has data." whenever the model reports data waiting, even while disconnected.
        /// </summary>
        public string ReadResultsToolTip
        {
            get
            {
                string s = "Read results from the SMU.\r\n";
                if (DataWaiting)
                {
                    s = s + "SMU has data.\r\n";
                }
                if (!IsConnected)
                {
                    s = s + "No SMU Connected.\r\n";
                }
                return s.Trim();
            }
        }

        public string SaveAsToolTip
        {
            get
            {
                string s = "Save mode or sequence to a file (Lists will be written to files in the the same folder).\r\n";
                if (ValidationErrorMessage != "")
                {
                    s = s + "Error(s):\r\n" + ValidationErrorMessage;
                }
                return s.Trim();
            }
        }

        /// <summary>
        /// Written from the NewData dialog just before the reader starts, and read when the points
        /// arrive.
        /// </summary>
        public bool ReaderAnalyseResults
        {
            get => readerAnalyseResults;
            set
            {
                readerAnalyseResults = value;
                RaisePropertyChanged("ReaderAnalyseResults");
            }
        }

        public int ReaderOverWriteDataSetIndex
        {
            get => readerOverWriteDataSetIndex;
            set
            {
                readerOverWriteDataSetIndex = value;
                RaisePropertyChanged("ReaderOverWriteDataSetIndex");
            }
        }
        /// <summary>
        /// Builds a new collection on every read: the "None" placeholder first, then every port
        /// from TopLevelModel. Index i above 0 therefore maps to ComPortsAll[i - 1]. The entries
        /// are the shared port objects, so setting a property on one changes the port itself.
        /// </summary>
        public ObservableCollection<PortInterfaceBase> PortNames
        {
            get
            {
                ObservableCollection<PortInterfaceBase> ret = new ObservableCollection<PortInterfaceBase>
                {
                    disconnectedPort
                };
                foreach (PortInterfaceBase p in TopLevelModel.Instance.ComPortsAll)
                {
                    ret.Add( (p));
                }

                return ret;
            }
        }

        /// <summary>
        /// Stored on the model. A changed value calls HandleSelected, and the SelectedPort setter
        /// then queues a reset to -1, so the index works as a one-shot trigger rather than a
        /// lasting selection.
        /// </summary>
        public int SelectedPortIndex
        {
            get { return smuModel.SelectedPortIndex; }
            set
            {
                if (smuModel.SelectedPortIndex!=value)
                {
                    smuModel.SelectedPortIndex = value;
                    HandleSelected();
                    RaisePropertyChanged("SelectedPortIndex");
                }
            }
        }

        public PortInterfaceBase SelectedPort
        {
            get
            {
                return selectedPort;
            }
            // Choosing the port this model already holds toggles it off. Choosing a port held
            // elsewhere is ignored. Choosing a free port first releases any current port, then
            // claims and connects the new one.
            set
            {
                try
                {
					// A port with an empty name is ignored; the finally block still queues the
					// index reset.
					if (value.PortName == "")
                    {
						return;
                    }
					
					// The port already belongs to this model, so the selection is treated as a
					// request to disconnect. The entry at the index chosen by HandleSelected is
					// then released.
					if (smuModel.Id == value.InstrumentHolderId)
					{
						if (selectedPort.InstType != InstrumentType.None)
						{
							DisconnectExecute(true);
							PortNames[smuModel.SelectedPortIndex].InstrumentHolderId = -1;
							PortNames[smuModel.SelectedPortIndex].IsConnected = false;
						}
						return;
					}
					// IsConnected with another holder id means a different SMU view owns this
					// port.
					if (value.IsConnected)
					{
						return;
					}
					
					// Switching from a held port to a new one: disconnect without a command
					// refresh, because connecting follows. The old port is then marked free.
					if (smuModel.Id != value.InstrumentHolderId && selectedPort.InstType!= InstrumentType.None)
					{
						DisconnectExecute(false);
						SelectedPort.InstrumentHolderId =-1;
						SelectedPort.IsConnected = false;
					}

                    // Moves the InstName subscription from the old port to the new one, so renames
                    // of only the held port update SMUName.
                    if (selectedPort != null)
                    {
                        selectedPort.PropertyChanged -= SelectedPort_PropertyChanged;
                    }
                    selectedPort = value;
                    selectedPort.PropertyChanged += SelectedPort_PropertyChanged;

                    // Only a port with a detected instrument is claimed. The placeholder and empty
                    // ports become the selection without connecting.
                    if (selectedPort.InstType!=InstrumentType.None)
                    {
                        // Claims the port with this model's Id and copies its instrument settings
                        // before ConnectExecute. The connection and mode load then use the right
                        // instrument limits.
                        SelectedPort.InstrumentHolderId = smuModel.Id;
                        smuModel.InstrumentSettings = SelectedPort.InstSetings;
                        PortName = SelectedPort.PortName;
                        SMUName = SelectedPort.InstName;

                        ConnectExecute();
                        SelectedPort.IsConnected = true;
                    }
                    RaisePropertyChanged("SelectedPort");
                }
                finally
                {
                    // Runs on every exit path, including the early returns. After the UI is idle
                    // it clears SelectedPortIndex so the same entry can be picked again.
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => { SelectedPortIndex = -1; }), DispatcherPriority.ApplicationIdle);
                }
            }
        }

		/// <summary>
		/// Null-guarded so bindings evaluated before a model is assigned read false.
		/// </summary>
		public bool IsConnected => (smuModel != null) && smuModel.IsConnected;

		public bool IsRunning => (smuModel != null) && smuModel.IsRunning;

        /// <summary>
        /// Looks up the named style in the application resources: yellow while the instrument is
        /// running, grey otherwise.
        /// </summary>
        public Style ResultsStyle
        {
            get
            {
                if (smuModel!=null)
                {
                    if (smuModel.IsRunning)
                    {
						return (Style)System.Windows.Application.Current.Resources["ItemNameNoVPadYellow"];
					}
                }
				return (Style)System.Windows.Application.Current.Resources["ItemNameNoVPadGrey"];
			}
        }




        public int ApplyProgress
        {
            get => applyProgress;
            private set
            {
                applyProgress = value;
                RaisePropertyChanged("ApplyProgress");
            }
        }

        public bool ApplyProgressVisible
        {
            get => applyProgressVisible;
            private set
            {
                applyProgressVisible = value;
                RaisePropertyChanged("ApplyProgressVisible");
            }
        }


        /// <summary>
        /// No setter notification; the worker progress handlers raise the change explicitly after
        /// updating.
        /// </summary>
        public int ReaderProgress { get; private set; }
        public bool ReaderProgressVisible { get; private set; }

        /// <summary>
        /// Gets or sets the name of the port.
        /// </summary>
        /// <value>The name of the port.</value>
        public string PortName
        {
            get => portName;
            set
            {
                portName = value;
                RaisePropertyChanged("PortName");
            }
        }

        public string SerialNumber
        {
            get => smuModel.SerialNumber;
            set
            {
                smuModel.SerialNumber = value;
                RaisePropertyChanged("SerialNumber");
            }
        }

		/// <summary>
		/// Detaches the three handlers from the old model before attaching them to the new one, so
		/// a replaced model no longer drives this view model.
		/// </summary>
		public SMUModel SMUModel
        {
            get => smuModel;
            set
            {
                if (smuModel != null)
                {
                    smuModel.NewData -= SmuModel_NewData;
                    smuModel.PropertyChanged -= SmuModel_PropertyChanged;
                    smuModel.IsValidChanged -= SmuModel_IsValidChanged;
                }

                smuModel = value;
                if (value != null)
                {
                    smuModel.NewData += SmuModel_NewData;
                    smuModel.PropertyChanged += SmuModel_PropertyChanged;
                    smuModel.IsValidChanged += SmuModel_IsValidChanged;
                }

                RaisePropertyChanged("SMUModel");
            }
        }

        public string Firmware
        {
            get => SMUModel.Firmware;
            set
            {
                SMUModel.Firmware = value;
                RaisePropertyChanged("Firmware");
            }
        }

        /// <summary>
        /// Returns "None" when no model is assigned, unlike SMUName and SerialNumber, which read
        /// the model directly.
        /// </summary>
        public string Model
        {
            get
            {
                if (SMUModel != null)
                {
                    return SMUModel.Model;
                }
                return "None";
            }

            set
            {
                SMUModel.Model = value;
                RaisePropertyChanged("Model");
            }
        }

        /// <summary>
        /// The name lives on the model. DisconnectExecute resets it to "None", and the held port's
        /// InstName keeps it updated.
        /// </summary>
        public string SMUName
        {
            get { return SMUModel.Name;}
            set
            {
                SMUModel.Name = value;
                RaisePropertyChanged("SMUName");
                
            }
        }

        /// <summary>
        /// Gets the name of the mode.
        /// </summary>
        /// <value>The name of the mode.</value>
        public string Name => Mode.ModeInterface.Description;


        public ObservableCollection<String> AllModes
        {
            get { return allModes; }
            set
            {
                allModes = value;
                RaisePropertyChanged("AllModes");
            }
        }

        public ObservableCollection<String> AllModesWithSequence
        {
            get { return allModesWithSequence; }
            set
            {
                allModesWithSequence = value;
                RaisePropertyChanged("AllModesWithSequence");
            }
        }

        public ObservableCollection<CHNL_MODE> AllModesWithSequenceEnum
        {
            get { return allModesWithSequenceEnum; }
            set
            {
                allModesWithSequenceEnum = value;
                RaisePropertyChanged("AllModesWithSequenceEnum");
            }
        }

        /// <summary>
        /// Sets or gets the current mode enum from the current mode string. Creates a new mode viewmodel for that mode when set.
        /// </summary>
        /// <value>The current mode.</value>
        public string CurrentMode
        {
            get => currentMode;
            set
            {
                currentMode = value;
                
                if (value != "")
                {
                    Mode = ManualSetupModeViewModel.FromString(value, SelectedModel, false); //also calls update valid commands.
                }
                else
                {
                    UpdateValidCommands();
                }
                RaiseChangeEvent();
                RaisePropertyChanged("CurrentMode");
                RaisePropertyChanged("CurrentModeEnum");
                RaisePropertyChanged("HasChanges");

            }
        }

        /// <summary>
        /// Linear search of AllModesWithSequenceEnum for the entry whose string value equals
        /// currentMode. No match, including an empty currentMode, returns CHNL_MODE.NONE.
        /// </summary>
        public CHNL_MODE CurrentModeEnum
        {
            get
            {
                foreach (CHNL_MODE g in AllModesWithSequenceEnum)
                {
                    if (g.GetStringValue() == currentMode)
                    {
                        return g;
                    }
                }
                return CHNL_MODE.NONE;
            }
            // Mirrors the CurrentMode setter, taking the enum's string value.
            set
            {
                currentMode = value.GetStringValue();
                if (value.GetStringValue() != "")
                {
                    Mode = ManualSetupModeViewModel.FromString(value.GetStringValue(), SelectedModel, false); //also calls update valid commands.
                }
                else
                {
                    UpdateValidCommands();
                }
                RaiseChangeEvent();
                RaisePropertyChanged("CurrentMode");
                RaisePropertyChanged("CurrentModeEnum");
                RaisePropertyChanged("HasChanges");

            }
        }

        /// <summary>
        /// Empty when no live mode can be read, for example while disconnected. Otherwise it
        /// reports the model's Sequence flag.
        /// </summary>
        public string SequenceEnabled
        {
            get
            {
                if (SelectedLiveMode != "")
                {
                    if (smuModel.Sequence)
                    {
                        return "Enabled";
                    }
                    else
                    {
                        return "Disabled";
                    }
                }
                return "";
            }
        }


        public int SelectedModeIndex
        {
            get { return selectedModeIndex; }
            set
            {
                selectedModeIndex = value;
                RaisePropertyChanged("SelectedModeIndex");
            }
        }

        /// <summary>
        /// Gets or sets the mode view model. This is the current mode view model in focus.
        /// </summary>
        /// <value>The mode.</value>
        public IManualSetupViewModel Mode
        {
            get => mode;

            set
            {
                if (mode != null)
                {
                    mode.ViewModelChanged -= OnModeChanged;
					SMUModel.Mode.PropertyChanged -= Mode_PropertyChanged;
                    mode.IsValidChanged -= OnIsValidChanged;
                }

                mode = value;
                if (value != null)
                {
					SMUModel.Mode = mode.ModeInterface;
					SMUModel.Mode.PropertyChanged += Mode_PropertyChanged;
					mode.ViewModelChanged += OnModeChanged;
                    mode.IsValidChanged += OnIsValidChanged;
                    // A newly set mode takes the current expander state.
                    mode.OpenAllExpanders(expandersOpen);
                }

                // Revalidates for the new mode, or clears the error text when the mode is null.
                UpdateValidCommands();
                RaisePropertyChanged("Mode");
                RaisePropertyChanged("SequenceEnabled");
                RaisePropertyChanged("HasChanges");
                RaisePropertyChanged("NoModeSelected");
                RaisePropertyChanged("ModeSelected");
            }
        }

        public bool NoModeSelected => (Mode == null) ;
        public bool ModeSelected => (Mode != null);

        /// <summary>
        /// Gets a value indicating whether this instance has changes.
        /// </summary>
        /// <value><c>true</c> if this instance has changes; otherwise, <c>false</c>.</value>
        public bool HasChanges => (Mode != null) && (Mode.HasChanges);

        /// <summary>
        /// Gets the mode value. The settings changed for a specific unit e.g. VForce, does not change the mode value.
        /// </summary>
        /// <value>The value.</value>
        public string Value => Mode.Value;

        /// <summary>
        /// The channel lives on the model, and every per-channel getter below casts it to an int
        /// index. Setting it raises no change here; UpdateDisplay refreshes the dependent bindings.
        /// </summary>
        public ChannelNumber SelectedChannel
        {
            get => SMUModel.SelectedChannel;
            set => SMUModel.SelectedChannel = value;
        }

        public string SelectedLiveMode
        {
            get
            {
                if (IsConnected)
                {
                    return SMUModel.GetLiveMode((int)SelectedChannel);
				}

				return "";
            }
        }

        /// <summary>
        /// Empty while disconnected or when the selected channel has no output. SelectedSource then
        /// falls through to its "0.000" default.
        /// </summary>
        public string SelectedLevelShape
        {
            get
            {
                if (IsConnected)
                {
                    if (SMUModel.HasOutput((int) SelectedChannel))
                    {
                        return SMUModel.GetLevelShape((int)SelectedChannel);
                    }
                }
                return "";
            }
        }

        /// <summary>
        /// Formats the source setting by level shape. Steady shows one level, Pulsed shows "level1
        /// or level2", and Sweep and Pulsed Sweep show "level1 to level2", each with the level
        /// unit. List shows the word "List". Any other shape, or no connection, shows "0.000".
        /// </summary>
        public string SelectedSource
        {
            get
            {
                if (IsConnected)
                {
                    switch (SelectedLevelShape)
                    {
                        case "Steady":
                            return (SMUModel.GetLevel1((int) SelectedChannel).ToEngineeringNotation(5) +
                                    SMUModel.GetLevelUnit((int)SelectedChannel));
                        case "Pulsed":
                            return ($"{SMUModel.GetLevel1((int) SelectedChannel).ToEngineeringNotation(5)}{SMUModel.GetLevelUnit((int) SelectedChannel)} or {SMUModel.GetLevel2((int) SelectedChannel).ToEngineeringNotation(5)}{SMUModel.GetLevelUnit((int) SelectedChannel)}");
                        case "Sweep":
                            return (
                                $"{SMUModel.GetLevel1((int) SelectedChannel).ToEngineeringNotation(5)}{SMUModel.GetLevelUnit((int) SelectedChannel)} to {SMUModel.GetLevel2((int) SelectedChannel).ToEngineeringNotation(5)}{SMUModel.GetLevelUnit((int) SelectedChannel)}");
                        case "List":
                            return ("List");
                        case "Pulsed Sweep":
                            return (
                                $"{SMUModel.GetLevel1((int) SelectedChannel).ToEngineeringNotation(5)}{SMUModel.GetLevelUnit((int) SelectedChannel)} to {SMUModel.GetLevel2((int) SelectedChannel).ToEngineeringNotation(5)}{SMUModel.GetLevelUnit((int) SelectedChannel)}");
                        default:
                            break;
                    }

                    
                }
                    return ("0.000");
            }
        }

        public string SelectedSourceName
        {
            get
            {
                if (IsConnected)
                {
                    return (SMUModel.GetSourceName((int) SelectedChannel));
                }
                return "Source";
            }
        }

        public string SelectedLimitName
        {
            get
            {
                if (IsConnected)
                {
                    return SMUModel.GetLimitName((int)SelectedChannel);
                }
                return "Limit";
            }
        }


        /// <summary>
        /// True while disconnected, so the placeholder value stays visible until a channel without
        /// a level is known.
        /// </summary>
        public bool SelectedSourceVisible => (!IsConnected) || (SMUModel.HasLevel((int) SelectedChannel));

        public string SelectedLimit
        {
            get
            {
                if (IsConnected)
                {
                    return (SMUModel.GetLimit((int) SelectedChannel).ToEngineeringNotation(5) +
                             SMUModel.GetLimitUnit((int) SelectedChannel));
                }

                return ("0.000");
            }
        }


        public bool SelectedLimitVisible => (!IsConnected) || (SMUModel.HasLimit((int)SelectedChannel));


        /// <summary>
        /// Shows the level area if the channel has either a level or a limit, and always while
        /// disconnected.
        /// </summary>
        public bool SelectedHasLevel => (!IsConnected) || ((SMUModel.HasLevel((int) SelectedChannel)) || (SMUModel.HasLimit((int) SelectedChannel)));


        /// <summary>
        /// A null math-type text is turned into an empty string, so SelectedPrimaryExtraVisible
        /// hides the field.
        /// </summary>
        public string SelectedPrimaryExtra
        {
            get
            {
                if (IsConnected)
                {
                    return (SMUModel.GetMathTypeText((int) SelectedChannel) ?? "");
                }

                return "";
            }
        }

        public bool SelectedPrimaryExtraVisible => SelectedPrimaryExtra != "";


        /// <summary>
        /// Disconnected shows "0.000". Hidden readings show dashes followed by the unit. For an ohm
        /// unit, the overload flag replaces the number with "Overload Ω". Otherwise the reading is
        /// shown in engineering notation with its unit.
        /// </summary>
        public string SelectedPrimary
        {
            get
            {
                if (IsConnected)
                {
                    if (GetCanShowValue((int)SelectedChannel))
                    {
                        string u = GetPrimaryUnit((int) SelectedChannel);
                        // All three spellings of the ohm unit are treated the same; the overload
                        // flag is checked only for resistance readings.
                        if ((u == "Ohm" || u == "Ohms" || u == "Ω"))
                        {
                            if (SelectedChannelIsOverloadOhms)
                            {
                                return "Overload Ω";
                            }
                            return GetPrimary((int)SelectedChannel).ToEngineeringNotation(5) +
                                GetPrimaryUnit((int)SelectedChannel);
                        }
                        return GetPrimary((int)SelectedChannel).ToEngineeringNotation(5) +
                                GetPrimaryUnit((int)SelectedChannel);
                    }

                    return "---.-----" +
                           GetPrimaryUnit((int) SelectedChannel);
                }
                return "0.000";
            }
        }

        /// <summary>
        /// Same rules as SelectedPrimary for the secondary reading. It returns an empty string when
        /// the connected channel has no secondary measurement.
        /// </summary>
        public string SelectedSecondary
        {
            get
            {
                if (IsConnected)
                {
                    if (SMUModel.HasSecondaryMeasurement((int)SelectedChannel))
                    {
                        if (GetCanShowValue((int)SelectedChannel))
                        {
                            string u = GetSecondaryUnit((int)SelectedChannel);
                            if ((u == "Ohm" || u == "Ohms" || u == "Ω") )
                            {
                                if (SelectedChannelIsOverloadOhms)
                                {
                                    return "Overload Ω";
                                }
                                return GetSecondary((int)SelectedChannel).ToEngineeringNotation(5) +
                                     GetSecondaryUnit((int)SelectedChannel);
                            }
                            return GetSecondary((int)SelectedChannel).ToEngineeringNotation(5) +
                                    GetSecondaryUnit((int)SelectedChannel);
                        }

                        return "---.-----" 
                               + GetSecondaryUnit((int)SelectedChannel);
                    }
                    return "";
                }
                return "0.000";
            }
        }

        public bool SelectedSecondaryVisible => (!IsConnected) || (SMUModel.HasSecondaryMeasurement((int)SelectedChannel));

        /// <summary>
        /// Each flag queries the model on every read. The view refreshes them through
        /// UpdateReadings and UpdateDisplay rather than through separate notifications.
        /// </summary>
        public bool SelectedChannelIsCV => SMUModel.GetCV((int) SelectedChannel);
        public bool SelectedChannelIsCLV => SMUModel.GetCLV((int)SelectedChannel);
        public bool SelectedChannelIsLVTrip => SMUModel.GetLVTrip((int)SelectedChannel);
        public bool SelectedChannelIsCC => SMUModel.GetCC((int)SelectedChannel);
        public bool SelectedChannelIsOVP => SMUModel.GetOVP((int) SelectedChannel);
        public bool SelectedChannelIsOCP => SMUModel.GetOCP((int) SelectedChannel);
        public bool SelectedChannelIsOPP => SMUModel.GetOPP((int)SelectedChannel);
        /// <summary>
        /// HV and LV both read false while disconnected, so neither indicator shows.
        /// </summary>
        public bool SelectedChannelIsHV => (SMUModel.GetHV((int)SelectedChannel)) && IsConnected;
        public bool SelectedChannelIsLV => (!SMUModel.GetHV((int)SelectedChannel)) && IsConnected;
        public bool SelectedChannelIsHWTrip => SMUModel.GetIsHWTrip((int)SelectedChannel);
        public bool SelectedChannelIsVDropOut => SMUModel.GetIsVDropOut((int)SelectedChannel);
        public bool SelectedChannelIsPowerFlex => SMUModel.GetIsPowerFlex((int) SelectedChannel);
        public bool SelectedChannelIsOverloadOhms => SMUModel.GetIsOverloadOhms((int)SelectedChannel);
        public bool SelectedChannelIsOTP => SMUModel.GetIsOTP((int)SelectedChannel);



        public bool CmdExeError => SMUModel.CmdExecutionError;
        public bool CmdError => SMUModel.CmdError;

        public bool CommsError => SMUModel.CommsError;

        #endregion
        #region Commands
        /// <summary>Gets the rename command.</summary>
        /// <value>The rename command.</value>
        public RelayCommand RenameCommand => new RelayCommand(p => OnRenameCommand(),
                                                              p => CanRename());


        /// <summary>Gets the Menu command.</summary>
        /// <value>The Menu command.</value>
        public RelayCommand MenuCommand => new RelayCommand(p => OnMenuCommand(),
                                                            p => CanMenu());

        /// <summary>The soft keys open the numeric input for the source level and the limit.</summary>
        public RelayCommand SoftKey1Command { get { return new RelayCommand(p => OnSoftKeyCommand(true), p => CanMenu()); } }

        /// <summary>
        /// Soft key two opens numeric input for the limit, passing false for the primary flag.
        /// </summary>
        public RelayCommand SoftKey2Command { get { return new RelayCommand(p => OnSoftKeyCommand(false), p => CanMenu()); } }


        public RelayCommand RunCommand => new RelayCommand(p => OnRunCommand(),
                                                           p => CanRun());

        public RelayCommand StopCommand => new RelayCommand(p => OnStopCommand(),
                                                            p => CanStop());

        /// <summary>
        /// Always enabled, because creating a mode needs no connection.
        /// </summary>
        public RelayCommand NewCommand => new RelayCommand(p => OnNewCommand());
        public RelayCommand LoadCommand => new RelayCommand(p => OnLoadCommand(), p => CanLoadFunc());

        public RelayCommand SaveAsCommand => new RelayCommand(p => OnSaveAsCommand(), p => CanSaveAsFunc());
        public RelayCommand CancelCommand => new RelayCommand(p => OnCancelCommand(), p => CanCancelFunc());

        public RelayCommand ApplyCommand => new RelayCommand(p => OnApplyCommand(), p => CanApplyFunc());

        public RelayCommand ReadResultsCommand => new RelayCommand(p => OnReadResults(), p => CanReadResults());


                                    
      public RelayCommand DisconnectCommand => new RelayCommand(p => OnDisconnect(), p => CanDisconnect());

        #endregion

        #region Privates

        /// <summary>
        /// Writes to the file name stored on the points by the reader worker, using the delimiter
        /// chosen from its extension.
        /// </summary>
        private void WriteData(SMUDataPoints results, string delimiter)
        {
            results.WriteData(results.Filename, delimiter, true);
        }


      
        /// <summary>
        /// Gets the primary (main readback) value for the channel 
        /// </summary>
        /// <param name="channelNumber">The channel number.</param>
        /// <returns>System.Double.</returns>
        private double GetPrimary(int channelNumber)
        {
            return SMUModel.GetPrimary(channelNumber);
        }

        /// <summary>
        /// Gets the secondary (aux readback) value of the channel 
        /// </summary>
        /// <param name="channelNumber">The channel number.</param>
        /// <returns>System.Double.</returns>
        private double GetSecondary(int channelNumber)
        {
            return SMUModel.GetSecondary(channelNumber);
        }

        /// <summary>
        /// Gets the can show value. If output is off and sequence is not running, then values are by default, not shown
        /// </summary>
        /// <param name="channelNumber">The channel number.</param>
        /// <returns><c>true</c> if this instance can show value; otherwise, <c>false</c>.</returns>
        private bool GetCanShowValue(int channelNumber)
        {
            return SMUModel.GetCanShowOffMeasurements(channelNumber) || SMUModel.IsRunning;
        }

        /// <summary>
        /// Gets the unit for the primary (main readback) value for the channel 
        /// </summary>
        /// <param name="channelNumber">The channel number.</param>
        /// <returns>System.String.</returns>
        private string GetPrimaryUnit(int channelNumber)
        {
            return SMUModel.GetPrimaryUnit(channelNumber);
        }

        /// <summary>
        /// Gets the unit for the secondary (aux readback) value of the channel 
        /// </summary>
        /// <param name="channelNumber">The channel number.</param>
        /// <returns>System.String.</returns>
        private string GetSecondaryUnit(int channelNumber)
        {
            return SMUModel.GetSecondaryUnit(channelNumber);
        }



        /// <summary>
        /// Refreshes the commands that depend on connection state, then revalidates the mode
        /// through UpdateValidCommands, which refreshes apply, save and cancel.
        /// </summary>
        private void RefreshCommands()
        {
            RenameCommand.RaiseCanExecuteChanged();
            MenuCommand.RaiseCanExecuteChanged();
            RefreshRunStopCommands();

            LoadCommand.RaiseCanExecuteChanged();
            ReadResultsCommand.RaiseCanExecuteChanged();
            RaisePropertyChanged("ReadResultsToolTip");
            UpdateValidCommands();
        }

        /// <summary>
        /// Each refresh is logged to DebugQueue before it is raised. The IsRunning branch calls
        /// this through the UI dispatcher.
        /// </summary>
        private void RefreshRunStopCommands()
        {
            DebugQueue.Instance.Add(DiagDebugType.Information, DiagSource.Main, nameof(RefreshRunStopCommands), "Before RunCommand.RaiseCanExecuteChanged()");
            RunCommand.RaiseCanExecuteChanged();
            DebugQueue.Instance.Add(DiagDebugType.Information, DiagSource.Main, nameof(RefreshRunStopCommands), "Before StopCommand.RaiseCanExecuteChanged()");
            StopCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// A negative index, such as the -1 written back after every selection, does nothing.
        /// Otherwise the entry is taken from a freshly built PortNames, where index 0 is the "None"
        /// placeholder.
        /// </summary>
        private void HandleSelected()
        {
            if (smuModel.SelectedPortIndex < 0)
            {
                return;
            }

            SelectedPort = PortNames[smuModel.SelectedPortIndex];
        }

        /// <summary>
        /// Connects through the chosen port object. When a mode is already being edited, the user
        /// is asked before LoadFromSMU replaces it; with no mode, it loads without asking.
        /// </summary>
        public void ConnectExecute()
        {
            SMUModel.SetPortAndConnect(SelectedPort);

            if (Mode != null)
            {
                if (new MessageBoxViewModel("Load latest Mode/Sequence from SMU?", "Connect") { Buttons = MessageBoxButton.YesNo, Image = MessageBoxImage.Question }.Show(MainWindowViewModel.Instance.Dialogs) == MessageBoxResult.Yes)
                    LoadFromSMU();
            }
            else
            {
                LoadFromSMU();
            }

            RaisePropertyChanged("PortName");
            RaisePropertyChanged("Model");
            RaisePropertyChanged("SerialNumber");

            RaisePropertyChanged("SelectedLiveMode");
            RaisePropertyChanged("SelectedPrimaryExtra");
            RaisePropertyChanged("SelectedPrimaryExtraVisible");
            RaisePropertyChanged("SourceSet");
            RaisePropertyChanged("LimitSet");
        }

        /// <summary>
        /// DisconnectExecute(false) is used when switching ports, because the connection that
        /// follows refreshes everything itself.
        /// </summary>
        public void DisconnectExecute(bool refreshCommands)
        {
            SMUModel.Disconnect();

            PortName = "";
            SMUName = "None";
            // Clears the displayed port and name, then refreshes every connection-dependent
            // binding so the view shows disconnected placeholders.
            RaisePropertyChanged("SerialNumber");
            RaisePropertyChanged("PortName");
            RaisePropertyChanged("Model");
            RaisePropertyChanged("SerialNumber");
            RaisePropertyChanged("SelectedLiveMode");
            RaisePropertyChanged("SelectedPrimaryExtra");
            RaisePropertyChanged("SelectedPrimaryExtraVisible");
            RaisePropertyChanged("SourceSet");
            RaisePropertyChanged("LimitSet");

            if (refreshCommands)
            {
                RefreshCommands();
            }
        }
// Begin commands



        private void OnRenameCommand()
        {
            // The rename dialog shows the model and full name and starts from the current SMUName.
            new SetInstrumentNameViewModel()
            {
                LabelText = "Enter new name for:\r\n" + smuModel.Model,
                Fullname = "Full name:\r\n" + smuModel.Fullname,
                NewName = SMUName,

                OnOK = (sender) =>
                    {
                        SMUName = sender.NewName;
                        // Finds the port entry whose InstFullname matches the model's full name
                        // and renames it too, so the port list shows the new name.
                        var x = PortNames.ToList().FindIndex(x2 => x2.InstFullname == smuModel.Fullname);
                        PortNames[x].InstName = sender.NewName;

                        RaisePropertyChanged("PortNames");
                        sender.Close();
                    },
                OnCloseRequest = (sender) => { sender.Close(); }
            }.Show(MainWindowViewModel.Instance.Dialogs);
        }
        private bool CanRename()
        {
            return smuModel.IsConnected;
        }
        private void OnMenuCommand()
        {
            new OtherMenuViewModel(SMUModel, ShowControls.Menu)
            {
                OnCloseRequest = (sender) => { sender.Close(); }
            }.Show(MainWindowViewModel.Instance.Dialogs);
        }
        private bool CanMenu()
        {
            return smuModel.IsConnected;
        }
        /// <summary>
        /// true opens numeric input for soft key one, the source level; false opens it for soft key
        /// two, the limit.
        /// </summary>
        private void OnSoftKeyCommand(bool isPrimary)
        {
            new NumericInputViewModel(this, isPrimary)
            {
                LabelText = isPrimary ? SoftKey1Label : SoftKey2Label,
                OnCloseRequest = (sender) => { sender.Close(); }
            }.Show(MainWindowViewModel.Instance.Dialogs);
        }


        /// <summary>
        /// With unapplied edits the user must confirm, because the instrument will run what it
        /// already holds rather than the edited mode.
        /// </summary>
        private void OnRunCommand()
        {
            if (HasChanges)
            {
                if (new MessageBoxViewModel("Un-applied changes. Are you sure you want to run the SMU?", "SMU Run") { Image = MessageBoxImage.Question, Buttons = MessageBoxButton.YesNo }.Show(MainWindowViewModel.Instance.Dialogs) != MessageBoxResult.Yes)
                {
                    return;
                }
            }
            DebugQueue.Instance.Add(DiagDebugType.Information, DiagSource.Main, nameof(OnRunCommand), "Start");
            SMUModel.RunStop(true);
            DebugQueue.Instance.Add(DiagDebugType.Information, DiagSource.Main, nameof(OnRunCommand), "End");
        }

        /// <summary>
        /// Enabled only when connected and not already running. CanStop is the inverse while
        /// connected.
        /// </summary>
        private bool CanRun()
        {
            var smu = smuModel.IsConnected;
            var run = smuModel.IsRunning;
            return (smu && !run);
        }

        private void OnStopCommand()
        {
            DebugQueue.Instance.Add(DiagDebugType.Information, DiagSource.Main, nameof(OnStopCommand), "Start");
            SMUModel.RunStop(false);
            DebugQueue.Instance.Add(DiagDebugType.Information, DiagSource.Main, nameof(OnStopCommand), "End");
        }

        /// <summary>
        /// Logs each evaluation of the running state, then requires both connected and running.
        /// </summary>
        private bool CanStop()
        {
            DebugQueue.Instance.Add(DiagDebugType.Information, DiagSource.Main, nameof(CanStop), $"Read IsRunning:{SMUModel.IsRunning}");
            var smu = smuModel.IsConnected;
            var run = smuModel.IsRunning;
            return ((smu) && (run));
        }


        /// <summary>
        /// Connects by port name through ComsClient rather than through a PortInterfaceBase. An
        /// empty name leaves everything untouched. This path asks about reloading based on
        /// SMUModel.Mode, not the Mode view model.
        /// </summary>
        internal void Connect(string portName)
        {
            PortName = portName;
            PortName = PortName;
            
            if (PortName != "")
            {

                IComsClient client = ComsClient.GetConnection(PortName);
                SMUModel.SetPortAndConnect(client);

                RaisePropertyChanged("PortName");
                RaisePropertyChanged("Model");
                RaisePropertyChanged("SerialNumber");
                RaisePropertyChanged("SelectedLiveMode");
                RaisePropertyChanged("SelectedPrimaryExtra");
                RaisePropertyChanged("SelectedPrimaryExtraVisible");

                if (SMUModel.Mode!=null)
                {
                    if (new MessageBoxViewModel("You are already editing a mode.\r\nDo you want to load the active mode from the SMU?", "Load from SMU") { Buttons = MessageBoxButton.YesNo, Image = MessageBoxImage.Question }.Show(MainWindowViewModel.Instance.Dialogs) == MessageBoxResult.Yes)
                        LoadFromSMU();
                }
                else
                {
                    LoadFromSMU();
                }

                 // Refreshes the command states only after the mode load, so apply and cancel see
                 // the loaded mode.
                 RefreshCommands();
 
            }
        }

        private void Disconnect()
        {
            DisconnectExecute(true);
        }

        private void OnDisconnect()
        {
            Disconnect();
        }

        private bool CanDisconnect()
        {
            return smuModel.IsConnected;
        }


        /// <summary>
        /// Builds the modes list
        /// </summary>
        private void BuildModesList()
        {
            AllModes = TopLevelModel.Instance.GetModesList(false);
            AllModesWithSequence = TopLevelModel.Instance.GetModesList(true);
            AllModesWithSequenceEnum = TopLevelModel.Instance.GetModesEnumList(true);
            currentMode = "";
        }



        /// <summary>
        /// Sets up the new mode dialog
        /// </summary>
        public void New()
        {
            new NewModeViewModel(SMUModel.InstrumentSettings)
            {
                // Fires on OK in dialog 
                OnOK = sender =>
                {
                    Task loadTask=new Task(async () => 
                    {
                        await Task.Delay(TimeSpan.FromSeconds(1)); //load mode does not work on first goes for sequences on ethernet. no time t solve
						// Dispatcher.Invoke brings the load back to the UI thread, because the
						// mode view model raises UI-bound notifications.
						Application.Current.Dispatcher.Invoke(() => LoadNewMode(sender));  //from non-UI thread
                    }
                    );
                    loadTask.Start();
                },
                //Fires on wanted to close/cancel in dialog 
                OnCloseRequest = sender => { sender.Close(); }
            }.Show(MainWindowViewModel.Instance.Dialogs);
        }

        /// <summary>
        /// The Mode setter has already built and validated the mode, so currentMode is written
        /// directly and its bindings are raised by hand.
        /// </summary>
        private void LoadNewMode(NewModeViewModel sender)
        {
            Mode = sender.GetModeViewModel(false, SMUModel.InstrumentSettings);
            currentMode = Mode.ModeInterface.GetName();
            RaisePropertyChanged("CurrentMode");
            RaisePropertyChanged("CurrentModeEnum");
            RaisePropertyChanged("HasChanges");
            sender.Close();
        }

        /// <summary>
        /// Loads the filename into the mode model, saying if it is STP or SEQ.
        /// </summary>
        /// <param name="filename">The filename.</param>
        public void LoadFile(string filename, GenericInstrument settings)
        {
            
            Mode = SMU.Model.Helpers.LoadFile(filename, settings);
            if (Mode != null)
            {
                currentMode = Mode.ModeInterface.GetName();
                RaisePropertyChanged("CurrentMode");
                RaisePropertyChanged("CurrentModeEnum");
                RaisePropertyChanged("HasChanges");
            }
            else
            {
                new MessageBoxViewModel("Error loading file.", "Load File") { Buttons = MessageBoxButton.OK, Image = MessageBoxImage.Warning }.Show(MainWindowViewModel.Instance.Dialogs);
            }
        }

        /// <summary>
        /// Loads the mode or sequence from binary data.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="packing">The packing.</param>
        /// <param name="showMessage">if set to <c>true</c> [show message].</param>
        /// <returns><c>true</c> if successful, <c>false</c> otherwise.</returns>
        public bool LoadModeBinary(byte[] data, int packing, bool showMessage, GenericInstrument settings)
        {
                Mode = ModeFileLoader.LoadFile(data, false, packing, settings, false);
                if (Mode != null)
                {
                    currentMode = Mode.ModeInterface.GetName();
                    RaisePropertyChanged("CurrentMode");
                    RaisePropertyChanged("CurrentModeEnum");
                    return true;
                }
                else
                {
                    if (showMessage)
                    {
                        new MessageBoxViewModel("Error loading file.", "Load File") { Buttons = MessageBoxButton.OK, Image = MessageBoxImage.Warning }.Show(MainWindowViewModel.Instance.Dialogs);
                    }
                }

            return false;
        }

        /// <summary>
        /// Saves the current model to the filename specified in the record.
        /// </summary>
        /// <param name="filename">The filename.</param>
        public void SaveFile(string filename)
        {
            SMU.Model.Helpers.SaveFile(Mode, filename);
        }

        /// <summary>
        /// The mode fills the list group and sequence flag through the ref parameters while
        /// producing the file bytes.
        /// </summary>
        public byte[] GetFileBinary(ref ListGroup lists, ref bool sequence)
        {
            return Mode.GetBinary(ref lists, ref sequence);
        }

        /// <summary>
        /// The list group is flagged as a sequence only when the mode interface's exact type is
        /// Sequence.
        /// </summary>
        public byte[] GetPacketBinary()
        {
            ListGroup lg = new ListGroup(Mode.ModeInterface.GetType()== typeof(SMU.Model.Sequence.Sequence) );
            return PacketBuilder.GetBinary(Mode.ModeInterface, ref lg);
        }

        /// <summary>
        /// Updates the valid commands.
        /// </summary>
        private void UpdateValidCommands()
        {
            IsValid = GetIsValid();
            RaisePropertyChanged("ApplyToolTip");
            RaisePropertyChanged("SaveAsToolTip");
            RaisePropertyChanged("CancelToolTip");
            CancelCommand.RaiseCanExecuteChanged();
            SaveAsCommand.RaiseCanExecuteChanged();
            ApplyCommand.RaiseCanExecuteChanged();


        }

        private void OnNewCommand()
        {
            New();
        }

        private bool CanLoadFunc()
        {
            return true;
        }

        /// <summary>
        /// Any exception from the file dialog or from LoadFile is logged to DebugQueue and shown as
        /// a load error, leaving the current mode in place.
        /// </summary>
        private void OnLoadCommand()
        {
            try
            {
                OpenFileDialogViewModel fd = new OpenFileDialogViewModel
                {
                    Title = "Open SMU File ...",
                    Filter = "SMU Files|*.stp;*.seq|STP Files *.stp|*.stp|Sequence Files *.seq|*.seq",
                    Multiselect = false
                };


                if (fd.Show(MainWindowViewModel.Instance.Dialogs))
                {
                    LoadFile(fd.FileName, SMUModel.InstrumentSettings);
                }
            }
            catch (Exception e)
            {
                DebugQueue.Instance.Add(DiagDebugType.Information, DiagSource.Main, nameof(OnLoadCommand),
                    "Exception: " + e.Message);
                new MessageBoxViewModel("Error loading mode or sequence file.", "Load Error") { Buttons = MessageBoxButton.OK, Image = MessageBoxImage.Error }.Show(MainWindowViewModel.Instance.Dialogs);
            }
        }


        private void OnSaveAsCommand()
        {
            // The exact type SequenceViewModel selects the sequence filter; any other mode view
            // model gets the .stp mode filter.
            if (Mode.GetType() == typeof(SequenceViewModel))
            {
                var fd = new SaveFileDialogViewModel { Filter = "Sequence Files *.seq|*.seq|XML File|*.xml" };
                if (fd.Show(MainWindowViewModel.Instance.Dialogs))
                {
                    // The save runs about one second after the dialog closes and then returns to
                    // the UI dispatcher.
                    Task t = new Task(async () =>
                    {
                        await Task.Delay(TimeSpan.FromSeconds(1)); //fix for instrument not returning settings on new file 1st save to Ethernet
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            // Validity is checked again when the delayed save actually runs,
                            // about one second after the dialog closed. An invalid mode is
                            // silently not written. A failed write is caught here, where it is
                            // thrown.
                            try
                            {
                                if (IsValid)
                                {
                                    SaveFile(fd.FileName);
                                }
                            }
                            catch (Exception e)
                            {
                                DebugQueue.Instance.Add(DiagDebugType.Information, DiagSource.Main, nameof(OnSaveAsCommand)+",Sequence",
                                    "Exception: " + e.Message);
                                new MessageBoxViewModel("Error saving sequence to file.", "Save Error") { Buttons = MessageBoxButton.OK, Image = MessageBoxImage.Error }.Show(MainWindowViewModel.Instance.Dialogs);
                            }
                        });
                    });
                    t.Start();
                }
            }
            else
            {
                var fd = new SaveFileDialogViewModel { Filter = "Mode Files *.stp|*.stp|XML File|*.xml" };
                if (fd.Show(MainWindowViewModel.Instance.Dialogs))
                {
                    Task t = new Task(async () =>
                    {
                        await Task.Delay(TimeSpan.FromSeconds(1)); //fix for instrument not returning settings on new file 1st save to Ethernet
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            // A failed write is caught here, where it is thrown.
                            try
                            {
                                if (IsValid)
                                {
                                    SaveFile(fd.FileName);
                                }
                            }
                            catch (Exception e)
                            {
                                DebugQueue.Instance.Add(DiagDebugType.Information, DiagSource.Main, nameof(OnSaveAsCommand) + ",Mode",
                                    "Exception: " + e.Message);
                                new MessageBoxViewModel("Error saving mode to file.", "Save Error") { Buttons = MessageBoxButton.OK, Image = MessageBoxImage.Error }.Show(MainWindowViewModel.Instance.Dialogs);
                            }
                        });
                    });
                    t.Start();
                }

            }

        }

        /// <summary>
        /// Saving needs only a valid mode, not a connection or changes. HasChanges is re-raised
        /// while changes exist, so its binding refreshes when the command is queried.
        /// </summary>
        private bool CanSaveAsFunc()
        {
            if (HasChanges)
            {
                RaisePropertyChanged("HasChanges");
            }

            return (IsValid);
        }

        /// <summary>Determines whether the mode or sequence can be applied.</summary>
        /// <returns><c>true</c> if the mode or sequence can be applied; otherwise, <c>false</c>.</returns>
        private bool CanApplyFunc()
        {
            if (HasChanges)
            {
                RaisePropertyChanged("HasChanges");
            }

            return (HasChanges && IsConnected && IsValid && !smuModel.IsRunning);
        }

       

        /// <summary>
        /// Joins the mode's errors with CRLF and trims the result; for example, errors "A" and "B"
        /// give "A" and "B" on two lines. ShowApplyWarning is set only when connected over Ethernet
        /// with more than 100000 list points. With no mode, this returns false and clears both.
        /// </summary>
        private bool GetIsValid()
        {
            if (mode != null)
            {
                System.Collections.Generic.List<string> validationErrorList = new System.Collections.Generic.List<string>();
                string s = "";
                bool ret = mode.GetIsValid(ref validationErrorList, s, 0);
                string e = "";
                foreach (string es in validationErrorList)
                {
                    e = e + es + "\r\n";
                }

                ValidationErrorMessage = e.Trim();
                if (IsConnected)
                {
                    // Serial connections never show the warning, however many list points there
                    // are.
                    if (mode.ModeInterface.TotalListPoints > 100000 && smuModel.COMSClient.ConnectionType ==PortType.Ethernet)
                    {
                        ShowApplyWarning = true; 
                    }
                    else
                    {
                        ShowApplyWarning = false;
                    }
                }
                else
                {
                    ShowApplyWarning = false;
                }
                RaisePropertyChanged("ValidationErrorMessage");
                RaisePropertyChanged("ValidationErrorMessageVisible");
                RaisePropertyChanged("ApplyToolTip");
                RaisePropertyChanged("SaveAsToolTip");

                return ret;
            }
            ValidationErrorMessage = "";

            ShowApplyWarning = false;
            RaisePropertyChanged("ValidationErrorMessage");
            RaisePropertyChanged("ValidationErrorMessageVisible");
            RaisePropertyChanged("ApplyToolTip");
            RaisePropertyChanged("SaveAsToolTip");

            return false;
        }


        private void OnApplyCommand()
        {
            applyWorker.RunWorkerAsync();
        }
        /// <summary>
        /// Cancelling means reloading from the instrument, so it needs a connection and something
        /// to discard.
        /// </summary>
        private bool CanCancelFunc()
        {
            return HasChanges && IsConnected;
        }

        /// <summary>
        /// Replaces the edited mode with the one on the instrument, then re-checks the instrument
        /// so the live mode display matches.
        /// </summary>
        private void OnCancelCommand()
        {
            LoadFromSMU();
            SMUModel.CheckInstrument();
            RaisePropertyChanged("SelectedLiveMode");
        }

        /// <summary>
        /// Loads from SMU. CAUTION wipes any changes currently in the app.
        /// </summary>
        public byte[] LoadFromSMU()
        {
            int packing=1;

            byte[] data;

            if (SMUModel.Sequence)
            {
                data=SMUModel.LoadSequenceFromSMU();
                if (data.Length!=0)
                {
                    Mode = SMU.Model.Helpers.LoadSequenceBinary(data, new List<LIST>(), packing, SMUModel.InstrumentSettings);
                }
            }
            else
            {
                data = SMUModel.LoadModeFromSMU();
                if (data.Length != 0)
                {
                    Mode = SMU.Model.Helpers.LoadModeBinary(data, new List<LIST>(), packing, SMUModel.InstrumentSettings);
                }
            }

            if (Mode != null)
            {
                Mode.ResetHasChanged();
                currentMode = Mode.ModeInterface.GetName();
                RaisePropertyChanged("HasChanges");
            }
          
            RaisePropertyChanged("SelectedModeIndex");
            RaisePropertyChanged("CurrentMode");
            RaisePropertyChanged("CurrentModeEnum");
            RaisePropertyChanged("NoModeSelected");
            return data;
        }

        public string LoadIDSMU()
        {
            // *IDN? is the IEEE 488.2 identification query. The locked call returns the
            // instrument's reply string.
            return SMUModel.SendQueryLocked("*IDN?\n");
        }


        /// <summary>
        /// Enabled only when connected, no read is in progress and the model reports waiting data.
        /// </summary>
        private bool CanReadResults()
        {
            return this.IsConnected &&
                     !resultsReaderWorker.IsBusy &&
                     DataWaiting;
        }

        /// <summary>
        /// The dialog picks saving, analysis and the dataset to overwrite. Saving first asks for a
        /// file through a save dialog whose default name is timestamped "yyyy-MM-dd HHmmss";
        /// cancelling it reads nothing. An empty file name means read without writing a file.
        /// Exceptions from starting the read are discarded, and the dialog closes in every case.
        /// </summary>
        private void OnReadResults()
        {
            new NewDataViewModel(this)
            {
                OnOK = (sender) =>
                {
                    if (sender.SaveData)
                    {
                        var fd = new SaveFileDialogViewModel
                        {
                            Filter = "Comma separaterd (.CSV)|*.CSV|Text File (.TXT)|*.TXT|Tab separated (.TSV)|*.TSV",
                            FileName = $"SMU Data {DateTime.Now:yyyy-MM-dd HHmmss}.csv"
                        };
                        if (fd.Show(MainWindowViewModel.Instance.Dialogs))
                        {
                            try
                            {
                                ReaderAnalyseResults = sender.AnalyseData;
                                ReaderOverWriteDataSetIndex = sender.SelectedDataSetIndex;
                                ReadResults(fd.FileName);
                            }
                            catch
                            {
                            }
                        }
                    }
                    else
                    {
                        try
                        {
                            ReaderAnalyseResults = sender.AnalyseData;
                            ReaderOverWriteDataSetIndex = sender.SelectedDataSetIndex;
                            ReadResults("");
                        }
                        catch
                        {
                        }
                    }

                    sender.Close();
                },
                OnCloseRequest = (sender) => { sender.Close(); }
            }.Show(MainWindowViewModel.Instance.Dialogs);
        }

        /// <summary>
        /// The progress bar is shown before the worker starts, so it appears without waiting for
        /// the first report. A busy worker gives a warning instead of a second read.
        /// </summary>
        private void ReadResults(string filename)
        {
            if (!resultsReaderWorker.IsBusy)
            {
                ReaderProgressVisible = true;
                RaisePropertyChanged("ReaderProgressVisible");
                resultsReaderWorker.RunWorkerAsync(filename);
            }
            else
            {
                new MessageBoxViewModel("Results already being downloaded.", "Read Results") { Buttons = MessageBoxButton.OK, Image = MessageBoxImage.Warning }.Show(MainWindowViewModel.Instance.Dialogs);
            }
        }

        /// <summary>
        /// Connection-dependent bindings: identity, port, firmware, set levels, sequence state,
        /// channel names and run state.
        /// </summary>
        private void UpdateOnConnection()
        {
            RaisePropertyChanged("Model");
            RaisePropertyChanged("SourceSet");
            RaisePropertyChanged("LimitSet");
            RaisePropertyChanged("SMUName");
            RaisePropertyChanged("SelectedPortIndex");

            RaisePropertyChanged("PortName");
            RaisePropertyChanged("SerialNumber");
            RaisePropertyChanged("Firmware");
            RaisePropertyChanged("SequenceEnabled");

            RaisePropertyChanged("SelectedPrimaryExtra");
            RaisePropertyChanged("SelectedPrimaryExtraVisible");

            RaisePropertyChanged("SelectedLiveMode");
            RaisePropertyChanged("SelectedLevelShape");
            RaisePropertyChanged("SelectedSourceName");
            RaisePropertyChanged("SelectedLimitName");

            RaisePropertyChanged("IsRunning");
            RaisePropertyChanged("ResultsStyle");

        }
        /// <summary>
        /// Full per-channel refresh, used for UpdateSelected and on ConfigUpdated. It covers
        /// visibility, names, mode, levels, readings and the status flags.
        /// </summary>
        private void UpdateDisplay()
        {
            RaisePropertyChanged("SelectedPrimaryExtra");
            RaisePropertyChanged("SelectedPrimaryExtraVisible");

            RaisePropertyChanged("SelectedChannel");

            RaisePropertyChanged("SelectedSourceVisible");
            RaisePropertyChanged("SelectedLimitVisible");

            RaisePropertyChanged("SelectedSourceName");
            RaisePropertyChanged("SelectedLimitName");

            RaisePropertyChanged("SelectedHasLevel");
            RaisePropertyChanged("CurrentMode");
            RaisePropertyChanged("CurrentModeEnum");
            RaisePropertyChanged("SelectedLevelShape");
            RaisePropertyChanged("IsRunning");
            RaisePropertyChanged("ResultsStyle");

            RaisePropertyChanged("SourceSet");
            RaisePropertyChanged("LimitSet");

            RaisePropertyChanged("SelectedPrimary");
            RaisePropertyChanged("SelectedSecondary");
            RaisePropertyChanged("SelectedSecondaryVisible");

            RaisePropertyChanged("SelectedChannelIsCV");
            RaisePropertyChanged("SelectedChannelIsCC");

            RaisePropertyChanged("SelectedChannelIsCLV");
            RaisePropertyChanged("SelectedChannelIsOVP");
            RaisePropertyChanged("SelectedChannelIsOCP");
            RaisePropertyChanged("SelectedChannelIsOPP");
            RaisePropertyChanged("SelectedChannelIsHV");
            RaisePropertyChanged("SelectedChannelIsLV");
            RaisePropertyChanged("SelectedChannelIsLVTrip");
            RaisePropertyChanged("SelectedChannelIsHWTrip");
            RaisePropertyChanged("SelectedChannelIsVDropOut");

        }

        /// <summary>
        /// Refreshes only the values that change on each Tick: readings, set levels and the status
        /// flags shown while running.
        /// </summary>
        private void UpdateReadings()
        {
            RaisePropertyChanged("SelectedPrimary");
            RaisePropertyChanged("SelectedSecondary");
            RaisePropertyChanged("SelectedSource");
            RaisePropertyChanged("SelectedLimit");
            RaisePropertyChanged("SelectedChannelIsCV");
			RaisePropertyChanged("SelectedChannelIsCC");
			RaisePropertyChanged("SelectedChannelIsOVP");
            RaisePropertyChanged("SelectedChannelIsOCP");
			RaisePropertyChanged("SelectedChannelIsOPP");
			RaisePropertyChanged("SelectedChannelIsHV");
			RaisePropertyChanged("SelectedChannelIsHWTrip");
			RaisePropertyChanged("SelectedChannelIsVDropOut");
			RaisePropertyChanged("SelectedChannelIsPowerFlex");
			RaisePropertyChanged("SelectedChannelIsOTP");
			RaisePropertyChanged("SelectedChannelIsOverloadOhms");
		}

		/// <summary>
		/// Forwards the expander state to the data view model and, when one exists, to the current
		/// mode.
		/// </summary>
		public override void OpenAllExpanders(bool open)
		{
            SmuDataViewModel.OpenAllExpanders(open);
            if (Mode != null)
            {
                Mode.OpenAllExpanders(open);
            }
        }

		#endregion





	}
}

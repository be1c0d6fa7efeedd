using MvvmDialogs.ViewModels;
using MvvmHelper;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using SMU.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace SMU.ViewModel.Arb
{
    /// <summary>
    /// Dialog that builds an arbitrary waveform from a list of steps (step, ramp, sine, saw and
    /// square), each edited in its own setting dialog. It previews the waveform and samples it
    /// into Points, one point every SampleTime milliseconds, which OK hands to the owner.
    /// </summary>
    public class ArbGeneratorViewModel : ObservableObject, IUserDialogViewModel
    {
        private ObservableCollection<StepBase> steps;
        private StepBase selectedStep;
        private double sampleTime = 1;
        private List<double> points = new List<double>();
        private PlotModel plotModel;

        public ArbGeneratorViewModel(bool isModal = true)
        {
            IsModal = isModal;
            Steps = new ObservableCollection<StepBase>();
        }

        #region Properties
        /// <summary>
        /// The waveform in the order it is output. Any change renumbers the steps and builds the
        /// points and the preview again.
        /// </summary>
        public ObservableCollection<StepBase> Steps
        {
            get { return steps; }
            set
            {
                if (steps != null)
                {
                    steps.CollectionChanged -= Steps_CollectionChanged;
                }
                steps = value;
                steps.CollectionChanged += Steps_CollectionChanged;
                RaisePropertyChanged("Steps");
                Build();
            }
        }

        public StepBase SelectedStep
        {
            get { return selectedStep; }
            set
            {
                selectedStep = value;
                RaisePropertyChanged("SelectedStep");
            }
        }

        /// <summary>
        /// Time between two points in milliseconds, the unit StepBase.GetPoint takes by default.
        /// Zero or less is refused and the previous time is kept.
        /// </summary>
        public double SampleTime
        {
            get { return sampleTime; }
            set
            {
                if (value > 0)
                {
                    sampleTime = value;
                    Build();
                }
                RaisePropertyChanged("SampleTime");
            }
        }

        /// <summary>
        /// The sampled waveform, handed to the list on OK.
        /// </summary>
        public List<double> Points
        {
            get { return points; }
            private set
            {
                points = value;
                RaisePropertyChanged("Points");
                RaisePropertyChanged("PointCount");
            }
        }

        public int PointCount => Points.Count;

        /// <summary>
        /// The steps drawn one after the other from their outline points; the time axis is in
        /// seconds.
        /// </summary>
        public PlotModel PlotModel
        {
            get { return plotModel; }
            private set
            {
                plotModel = value;
                RaisePropertyChanged("PlotModel");
            }
        }

        /// <summary>
        /// The step types offered for a new step.
        /// </summary>
        public IEnumerable<ArbStepType> StepTypes => (ArbStepType[])Enum.GetValues(typeof(ArbStepType));
        #endregion

        #region Commands
        /// <summary>
        /// Opens the setting dialog for a new step; the parameter is the ArbStepType or its name.
        /// </summary>
        public RelayCommand NewStepCommand { get { return new RelayCommand(p => NewStep(p), p => p != null); } }

        public RelayCommand EditStepCommand { get { return new RelayCommand(p => EditStep(), p => SelectedStep != null); } }

        public RelayCommand DeleteStepCommand { get { return new RelayCommand(p => DeleteStep(), p => SelectedStep != null); } }

        public RelayCommand OKCommand { get { return new RelayCommand(p => OK(), p => Points.Count > 0); } }

        public RelayCommand CancelCommand { get { return new RelayCommand(p => RequestClose()); } }
        #endregion

        #region Callbacks
        /// <summary>
        /// When set, OK hands this view model to the handler, which owns closing the dialog.
        /// </summary>
        public Action<ArbGeneratorViewModel> OnOK { get; set; }
        /// <summary>
        /// When set, Cancel and RequestClose call this handler instead of closing directly.
        /// </summary>
        public Action<ArbGeneratorViewModel> OnCloseRequest { get; set; }
        #endregion

        #region Step editing
        private void NewStep(object parameter)
        {
            ArbStepType type = parameter is ArbStepType stepType ? stepType : (ArbStepType)Enum.Parse(typeof(ArbStepType), parameter.ToString());
            ShowStepDialog(type, null);
        }

        /// <summary>
        /// The dialog edits a copy, so Cancel leaves the step as it was and Update puts the copy
        /// in its place.
        /// </summary>
        private void EditStep()
        {
            if (SelectedStep != null)
            {
                ShowStepDialog(SelectedStep.StepType, SelectedStep);
            }
        }

        private void DeleteStep()
        {
            if (SelectedStep != null)
            {
                Steps.Remove(SelectedStep);
                SelectedStep = null;
            }
        }

        private enum StepAction { Insert, Append, Update }

        /// <summary>
        /// Opens the setting dialog of the type: a new step when original is null, else a copy of
        /// original in the edit form.
        /// </summary>
        private void ShowStepDialog(ArbStepType type, StepBase original)
        {
            StepBase copy = original?.Duplicate();
            ArbStepViewModelBase dialog = null;
            switch (type)
            {
                case ArbStepType.Step:
                    StepSettingViewModel stepVM = copy == null ? new StepSettingViewModel() : new StepSettingViewModel((StepStep)copy);
                    stepVM.OnInsert = s => StepDone(s, s.StepParams, original, StepAction.Insert);
                    stepVM.OnAppend = s => StepDone(s, s.StepParams, original, StepAction.Append);
                    stepVM.OnUpdate = s => StepDone(s, s.StepParams, original, StepAction.Update);
                    dialog = stepVM;
                    break;
                case ArbStepType.Ramp:
                    RampSettingViewModel rampVM = copy == null ? new RampSettingViewModel() : new RampSettingViewModel((RampStep)copy);
                    rampVM.OnInsert = s => StepDone(s, s.StepParams, original, StepAction.Insert);
                    rampVM.OnAppend = s => StepDone(s, s.StepParams, original, StepAction.Append);
                    rampVM.OnUpdate = s => StepDone(s, s.StepParams, original, StepAction.Update);
                    dialog = rampVM;
                    break;
                case ArbStepType.Sine:
                    SineSettingViewModel sineVM = copy == null ? new SineSettingViewModel() : new SineSettingViewModel((SineStep)copy);
                    sineVM.OnInsert = s => StepDone(s, s.StepParams, original, StepAction.Insert);
                    sineVM.OnAppend = s => StepDone(s, s.StepParams, original, StepAction.Append);
                    sineVM.OnUpdate = s => StepDone(s, s.StepParams, original, StepAction.Update);
                    dialog = sineVM;
                    break;
                case ArbStepType.Saw:
                    SawSettingViewModel sawVM = copy == null ? new SawSettingViewModel() : new SawSettingViewModel((SawStep)copy);
                    sawVM.OnInsert = s => StepDone(s, s.StepParams, original, StepAction.Insert);
                    sawVM.OnAppend = s => StepDone(s, s.StepParams, original, StepAction.Append);
                    sawVM.OnUpdate = s => StepDone(s, s.StepParams, original, StepAction.Update);
                    dialog = sawVM;
                    break;
                case ArbStepType.Square:
                    SquareSettingViewModel squareVM = copy == null ? new SquareSettingViewModel() : new SquareSettingViewModel((SquareStep)copy);
                    squareVM.OnInsert = s => StepDone(s, s.StepParams, original, StepAction.Insert);
                    squareVM.OnAppend = s => StepDone(s, s.StepParams, original, StepAction.Append);
                    squareVM.OnUpdate = s => StepDone(s, s.StepParams, original, StepAction.Update);
                    dialog = squareVM;
                    break;
            }
            dialog.OnCloseRequest = s => s.Close();
            dialog.Show(MainWindowViewModel.Instance.Dialogs);
        }

        /// <summary>
        /// An edited step replaces its original. A new step is inserted before the selected step,
        /// or appended when none is selected or Add was pressed.
        /// </summary>
        private void StepDone(ArbStepViewModelBase dialog, StepBase step, StepBase original, StepAction action)
        {
            int index = original != null ? Steps.IndexOf(original) : -1;
            if (index >= 0)
            {
                Steps[index] = step;
            }
            else if (action == StepAction.Insert && SelectedStep != null)
            {
                Steps.Insert(Steps.IndexOf(SelectedStep), step);
            }
            else
            {
                Steps.Add(step);
            }
            SelectedStep = step;
            dialog.Close();
        }
        #endregion

        #region Points and preview
        private void Steps_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Build();
        }

        /// <summary>
        /// Numbers the steps from 1, samples the waveform and draws the preview.
        /// </summary>
        private void Build()
        {
            for (int i = 0; i < Steps.Count; i++)
            {
                Steps[i].SetNumber(i + 1);
            }
            Points = GetPoints();
            PlotModel = BuildPlotModel();
        }

        /// <summary>
        /// Each step (and each of its repeats) gives its duration divided by SampleTime points,
        /// taken from the start of the step; e.g. a 1 s ramp at 100 ms gives 10 points, the first
        /// at the start level.
        /// </summary>
        private List<double> GetPoints()
        {
            List<double> result = new List<double>();
            foreach (StepBase step in Steps)
            {
                int count = (int)Math.Round(step.GetDuration() * 1000d / SampleTime);
                for (int repeat = 0; repeat <= step.RepeatCount; repeat++)
                {
                    for (int i = 0; i < count; i++)
                    {
                        result.Add(step.GetPoint(i * SampleTime));
                    }
                }
            }
            return result;
        }

        private PlotModel BuildPlotModel()
        {
            OxyColor lineColor = OxyColor.FromRgb(255, 0, 0);
            OxyColor textColor = OxyColor.FromRgb(255, 255, 255);
            OxyColor backgroundColor = OxyColor.FromRgb(51, 51, 51);

            PlotModel model = new PlotModel()
            {
                PlotAreaBorderColor = textColor,
                IsLegendVisible = false,
                Background = backgroundColor,
                TextColor = textColor,
                Title = string.Format("{0} points", Points.Count)
            };
            model.Axes.Add(new LinearAxis
            {
                Title = "Time (s)",
                Position = AxisPosition.Bottom,
                TicklineColor = textColor,
                Key = "X"
            });
            model.Axes.Add(new LinearAxis
            {
                Title = "Level",
                Position = AxisPosition.Left,
                TicklineColor = textColor,
                Key = "Y"
            });

            List<DataPoint> outline = new List<DataPoint>();
            double startTime = 0;
            foreach (StepBase step in Steps)
            {
                outline.AddRange(step.GetGraphPoints(startTime));
                startTime += step.GetTotalDuration();
            }
            model.Series.Add(new LineSeries
            {
                Color = lineColor,
                XAxisKey = "X",
                YAxisKey = "Y",
                LineStyle = LineStyle.Solid,
                ItemsSource = outline
            });
            return model;
        }
        #endregion

        #region IUserDialogViewModel
        private void OK()
        {
            if (OnOK != null)
            {
                OnOK(this);
            }
            else
            {
                Close();
            }
        }

        /// <summary>
        /// Raises DialogClosing, which the dialog host uses to remove and close this dialog.
        /// </summary>
        public void Close()
        {
            DialogClosing?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Adding this view model to the collection is what shows it as a dialog.
        /// </summary>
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

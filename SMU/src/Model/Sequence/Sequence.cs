/*
 * Holds a sequence setup as an ordered list of steps, each carrying its own mode, plus one DIO
 * configuration shared by all of them. The Steps setter and the collection handler keep a
 * PropertyChanged subscription on every step in the list, so a step's ValidationRequired or
 * HasChanged change is raised again by the sequence. Assigning DIOConfig hands that one instance
 * to every step, and SetInstrument moves every step to another instrument inside a
 * BeginInit/EndInit pair. Members that describe a single setup reach through to the first step's
 * mode.
 */
using MvvmHelper;
using System;
using System.Collections.ObjectModel;
using Instrument;
using System.Collections.Specialized;
using System.ComponentModel;

namespace SMU.Model.Sequence
{
    public class Sequence : ModelBase, IManualSetupMode
    {
        private DIOConfig dioConfig;
        private ObservableCollection<SequenceStep> steps;
        private GenericInstrument settings;
        private string description = "Sequence";
        public Sequence(GenericInstrument settings) : base() 
        {
            Settings = settings;
            Steps = new ObservableCollection<SequenceStep>();
            // Steps must be assigned first: the DIOConfig setter walks Steps to give each step the
            // configuration, and a null collection would throw.
            DIOConfig = new SMU.Model.Sequence.DIOConfig();
        }
        
        /// <summary>
        /// Keeps subscriptions matched to membership: removed steps are unhooked so they stop
        /// reaching this sequence, and added steps are hooked so their changes are forwarded.
        /// </summary>
        private void Steps_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (SequenceStep item in e.OldItems) item.PropertyChanged -= new PropertyChangedEventHandler(Step_PropertyChanged);
            }
            if (e.NewItems != null)
            {
                foreach (SequenceStep item in e.NewItems) item.PropertyChanged += new PropertyChangedEventHandler(Step_PropertyChanged);
            }
        }
        private void Step_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ValidationRequired):
                    // Forwards a step's ValidationRequired change; both flags follow !initialise,
                    // so they are false while initialise is set.
                    RaisePropertyChanged(nameof(ValidationRequired), !initialise, !initialise);
                    break;
                case nameof(HasChanged):
                    RaisePropertyChanged(nameof(HasChanged));
                    break;
            }
        }

        /// <summary>
        /// Sums the list points of every step's mode, for example steps of 10 and 5 points give 15;
        /// with no steps the total is 0.
        /// </summary>
        public int TotalListPoints
        {
            get
            {
                int total = 0;
                if (Steps.Count>0)
                {
                    foreach (SequenceStep step in Steps) total += step.Mode.TotalListPoints;
                }
                return total;
            }
        }

        public GenericInstrument Settings
        {
            get => settings;
            set
            {
                settings = value;
                RaisePropertyChanged(nameof(Settings));
            }
        }

        public static string Name => "Sequence";

        public string LongName => "Sequence";

        public CHNL_MODE Mode => CHNL_MODE.SEQUENCE;

        public override double Min => 0;

        public override double Max => 25;

        /// <summary>
        /// Only steps present when the configuration is assigned receive it; a step added
        /// afterwards keeps whatever configuration it already had.
        /// </summary>
        public DIOConfig DIOConfig
        {
            get => dioConfig;
            set
            {
                dioConfig = value;
                SetDIOConfig(dioConfig);
                RaisePropertyChanged(nameof(DIOConfig));
            }
        }

        public ObservableCollection<SequenceStep> Steps 
        { 
            get => steps;
            set
            {
                // The old collection and its steps are unhooked before replacement so they no
                // longer raise changes on this sequence.
                if (steps!=null) steps.CollectionChanged -= new NotifyCollectionChangedEventHandler(Steps_CollectionChanged);
                if (steps!=null) foreach (SequenceStep item in steps) item.PropertyChanged -= new PropertyChangedEventHandler(Step_PropertyChanged);
                // A null value throws on the next line when the handler is attached.
                steps = value;
                steps.CollectionChanged += new NotifyCollectionChangedEventHandler(Steps_CollectionChanged);
                foreach (SequenceStep item in steps) item.PropertyChanged += new PropertyChangedEventHandler(Step_PropertyChanged);
                RaisePropertyChanged(nameof(Steps));
            }
        }


        public void SetHasChanged()
        {
            HasChanged = true;
        }

        /// <summary>
        /// Only SMU4001 maps to MODEL_SMU4001; every other instrument model is written as
        /// MODEL_SMU4201.
        /// </summary>
        public MODEL_FLAG GetFileModel()
        {
            InstrumentModel model = settings.Model;
            if (model != InstrumentModel.SMU4001)
            {
                return MODEL_FLAG.MODEL_SMU4201;
            }
            else
            {
                return MODEL_FLAG.MODEL_SMU4001;
            }
        }

        /// <summary>
        /// Writes the field directly, so no Settings change is raised; each step's returned text is
        /// appended in step order, and the result is empty when there are no steps.
        /// </summary>
        public string SetInstrument(GenericInstrument settings)
        {
            BeginInit();
            this.settings = settings;
            string str = "";
            if (Steps!= null && Steps.Count>0)
            {
                foreach (SequenceStep step in Steps)
                {
                    str = str + step.SetInstrument(settings);
                }
            }
            EndInit();
            return str;
        }

        /// <summary>
        /// Clears the change flag on the sequence, its DIO configuration and every step, so Changed
        /// reports false afterwards unless New is set.
        /// </summary>
        public void ResetHasChanged()
        {
            HasChanged = false;
            DIOConfig.ResetHasChanged();
            foreach (SequenceStep step in Steps)
            {
                step.ResetHasChanged();
            }
        }

        public string GetName()
        {
            return Name;
        }
        public string GetLongName()
        {
            return LongName;
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// True for a sequence that was edited or has not been saved yet.
        /// </summary>
        public override bool Changed()
        {
            return HasChanged || New;
        }

        private void SetDIOConfig(DIOConfig dioConfig)
        {
            foreach (SequenceStep step in Steps)
            {
                step.DioConfig = dioConfig;
            }
        }

        /// <summary>
        /// Passes the same step limit to every step; the sequence keeps no limit of its own.
        /// </summary>
        public void SetMaxStepNum(int maxStepNum)
        {
            foreach (SequenceStep step in Steps)
            {
                step.SetMaxStepNum(maxStepNum);
            }
        }

        /// <summary>
        /// Any value is accepted, since validity is judged by the steps rather than by the
        /// sequence.
        /// </summary>
        public override bool IsValidValue(object value)
        {
            return true;
        }

        public event EventHandler VoltageRangeChanged;

        public event EventHandler CurrentRangeChanged;

        public string Description
        {
            get => description;
            set
            {
                description = value;
                // A new description asks for validation as well as raising the change.
                RaisePropertyChanged(nameof(Description), raiseValidationRequired: true);
            }
        }

        public static string Info => "Sequence Mode";

        #region Setup of the first step

        // A sequence has no terminals, ranges, math or sorting of its own: each step carries its
        // own setup. Read as a single setup, a sequence is the setup its first step starts the
        // output with, so these members reach the first step's mode. With no steps there is none:
        // the getters give null or an empty list (PrimaryMeasurement gives Voltage) and the
        // setters do nothing.

        private IManualSetupMode FirstMode => Steps.Count > 0 ? Steps[0].Mode : null;

        public ITerminals Terminals
        {
            get => FirstMode?.Terminals;
            set
            {
                if (FirstMode != null) FirstMode.Terminals = value;
            }
        }

        /// <summary>
        /// With no steps a new empty collection is returned on every call, so items added to it are
        /// not kept.
        /// </summary>
        public ObservableCollection<ITerminals> AllowedTerminals => FirstMode?.AllowedTerminals ?? new ObservableCollection<ITerminals>();

        public IOffState OffState
        {
            get => FirstMode?.OffState;
            set
            {
                if (FirstMode != null) FirstMode.OffState = value;
            }
        }

        public ObservableCollection<IOffState> AllowedOffStates => FirstMode?.AllowedOffStates ?? new ObservableCollection<IOffState>();

        public void SetShape(ISourceShape shape)
        {
            FirstMode?.SetShape(shape);
        }

        public IMath Math
        {
            get => FirstMode?.Math;
            set
            {
                if (FirstMode != null) FirstMode.Math = value;
            }
        }

        public MeasurementType PrimaryMeasurement
        {
            get => FirstMode?.PrimaryMeasurement ?? MeasurementType.Voltage;
            set
            {
                if (FirstMode != null) FirstMode.PrimaryMeasurement = value;
            }
        }

        public ObservableCollection<MeasurementType> AllowedMeasurementTypes => FirstMode?.AllowedMeasurementTypes ?? new ObservableCollection<MeasurementType>();

        public ISorting Sorting
        {
            get => FirstMode?.Sorting;
            set
            {
                if (FirstMode != null) FirstMode.Sorting = value;
            }
        }

        public VoltageRange VoltageRange => FirstMode?.VoltageRange;

        public CurrentRange CurrentRange => FirstMode?.CurrentRange;

        public ISorting FindSorting(Type sortingType)
        {
            return FirstMode?.FindSorting(sortingType);
        }

        #endregion

        /// <summary>
        /// An independent copy: the description, a copy of the DIO configuration shared by the
        /// copied steps, and a copy of each step, moved to the given instrument. A sequence is
        /// never itself part of a sequence, so the sequence flag has no effect; each step's mode
        /// is copied as a sequence mode.
        /// </summary>
        public IManualSetupMode Duplicate(bool sequence, GenericInstrument settings)
        {
            // The copy starts on this sequence's instrument and is moved to the given one by
            // SetInstrument at the end.
            Sequence copy = new Sequence(Settings);
            copy.Description = Description;
            foreach (SequenceStep step in Steps)
            {
                // Adding to the copy's collection runs its CollectionChanged handler, so each
                // duplicated step is hooked as it is added.
                copy.Steps.Add(step.Duplicate());
            }
            // Assigned after all steps are copied so SetDIOConfig gives the one copied
            // configuration to every copied step.
            copy.DIOConfig = DIOConfig.Duplicate();
            // The text returned by SetInstrument is discarded here.
            copy.SetInstrument(settings);
            return copy;
        }
    }
}

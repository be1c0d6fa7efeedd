/*
 * Holds the configuration of one channel mode: terminals, off state, current and voltage ranges,
 * protection, math, sorting and DIO settings, plus the lists of choices offered for each.
 * BaseBuildAllowedLists must run first, because it creates the single range and
 * off-state-measurement instances that every later selection is mapped onto by runtime type
 * through the Find methods. UpdateAllowedRanges filters those instances against the instrument
 * limits and the mode's usable-name lists, and SetInstrument reruns it after passing the new
 * instrument to Math, Protection and sorting. Changes in the Protection, Math and Sorting objects
 * are re-raised as property changes of this mode, and most setters also fire ModeChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace SMU.Model;

/// <summary>
/// Derived modes supply the names, list size, sign rules and the concrete SetCurrentRange and
/// SetVoltageRange behaviour; this base class keeps the shared selections and the allowed lists
/// they are picked from.
/// </summary>
public abstract class ManualSetupMode : ModelBase, IManualSetupMode
{
    private string description;

    internal ObservableCollection<ITerminals> allowedTerminals;

    internal ObservableCollection<IOffState> allowedOffStates;

    internal ObservableCollection<IOffStateMeas> allowedOffStateMeas;

    /// <summary>
    /// Every off-state measurement instance, in fixed order; UpdateAllowedOffStateMeasurements
    /// rebuilds allowedOffStateMeas from it by position.
    /// </summary>
    internal ObservableCollection<IOffStateMeas> allOffStateMeas;

    internal ObservableCollection<MeasurementType> allowedMeasurementTypes;

    internal ObservableCollection<CurrentRange> allowedCurrentRanges;

    internal ObservableCollection<CurrentRange> allowedAutoCurrentRanges;

    /// <summary>
    /// Holds one instance per current range type, auto first; UpdateAllowedRanges records removals
    /// as indices into this list, so its order must stay fixed once it is built.
    /// </summary>
    internal ObservableCollection<CurrentRange> allCurrentRanges;

    internal ObservableCollection<VoltageRange> allowedVoltageRanges;

    internal ObservableCollection<VoltageRange> allowedAutoVoltageRanges;

    /// <summary>
    /// Holds one instance per voltage range type, auto first; removals are recorded as indices into
    /// this list, as with allCurrentRanges.
    /// </summary>
    internal ObservableCollection<VoltageRange> allVoltageRanges;

    private ITerminals terminals;

    private IOffState offState;

    private IOffStateMeas offStateMeas;

    private IMath math;

    private MeasurementType primaryMeasurement;

    private ISorting sorting;

    private SMU.Model.Sequence.DIOConfig dioConfig;

    internal ObservableCollection<ISorting> allSorting;

    private Protection protection;

    private Instrument.GenericInstrument settings;

    internal CurrentRange autoMinCurrentRange;

    internal VoltageRange autoMinVoltageRange;

    internal CurrentRange currentRange;

    internal VoltageRange voltageRange;

    public abstract int TotalListPoints { get; }

    public abstract bool AllowNegative { get; }

    public abstract bool AllowZero { get; }

    public abstract string LongName { get; }

    public abstract CHNL_MODE Mode { get; }

    public abstract string LimitPowerLimit { get; }

    public abstract void SetCurrentRange();

    public abstract void SetVoltageRange();

    public abstract string GetName();

    public abstract string GetLongName();

    public abstract void ResetHasChanged();

    public abstract void SetShape(ISourceShape shape);

    /// <summary>
    /// Range names this mode may use, checked by UpdateAllowedRanges against each range's Name; the
    /// entry "All" admits every name. They start empty and are passed again by SetInstrument.
    /// </summary>
    internal List<string> useableVoltageRanges = new List<string>();

    internal List<string> useableAutoVoltageRanges = new List<string>();

    internal List<string> useableCurrentRanges = new List<string>();

    internal List<string> useableAutoCurrentRanges = new List<string>();

    public event EventHandler ModeChanged;

    public event EventHandler VoltageRangeChanged;

    public event EventHandler CurrentRangeChanged;

    /// <summary>
    /// Math starts as MathNone and Protection as a new instance for the instrument; going through
    /// the setters subscribes this mode to their PropertyChanged events.
    /// </summary>
    public ManualSetupMode(MeasurementType measurementType, Instrument.GenericInstrument settings)
    {
        this.settings = settings;
        MeasType = measurementType;
        Math = new MathNone(measurementType, settings);
        Protection = new Protection(settings);
        DIOConfig = new SMU.Model.Sequence.DIOConfig();
    }

    public override void RaiseChangeEvent()
    {
        this.ModeChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// ModeChanged fires before VoltageRangeChanged, so a listener to both sees the general change
    /// first.
    /// </summary>
    internal void RaiseVoltageRangeChangeEvent()
    {
        RaiseChangeEvent();
        this.VoltageRangeChanged?.Invoke(this, EventArgs.Empty);
    }

    internal void RaiseCurrentRangeChangeEvent()
    {
        RaiseChangeEvent();
        this.CurrentRangeChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Re-raises the Protection values under the names of this mode's wrapper properties, so
    /// bindings to ProtectionOCPValue and the others update when Protection changes them itself;
    /// other property names are ignored.
    /// </summary>
    private void Protection_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case "OCPValue":
                RaisePropertyChanged("ProtectionOCPValue");
                break;
            case "ValidationRequired":
                // Both extra arguments are !initialise, so they are false while initialise is set.
                RaisePropertyChanged("ValidationRequired", !initialise, !initialise);
                break;
            case "OVPValue":
                RaisePropertyChanged("ProtectionOVPValue");
                break;
            case "OPPValue":
                RaisePropertyChanged("ProtectionOPPValue");
                break;
        }
    }

    /// <summary>
    /// Forwards only ValidationRequired and HasChanged from the math object; other property names
    /// are dropped.
    /// </summary>
    private void Math_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case "ValidationRequired":
                RaisePropertyChanged("ValidationRequired", !initialise, !initialise);
                break;
            case "HasChanged":
                RaisePropertyChanged("HasChanged");
                break;
        }
    }

    private void Sorting_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case "ValidationRequired":
                RaisePropertyChanged("ValidationRequired", !initialise, !initialise);
                break;
            case "HasChanged":
                RaisePropertyChanged("HasChanged");
                break;
        }
    }

    public Instrument.GenericInstrument Settings => settings;

    public SMU.Model.Sequence.DIOConfig DIOConfig
    {
        get => dioConfig;
        set
        {
            dioConfig = value;
            RaisePropertyChanged("DIOConfig");
            RaiseChangeEvent();
        }
    }

    /// <summary>
    /// Swapping in a new Protection detaches the handler from the old instance first, so the old
    /// object's later changes no longer reach this mode.
    /// </summary>
    public Protection Protection
    {
        get => protection;
        internal set
        {
            if (protection != null)
            {
                protection.PropertyChanged -= Protection_PropertyChanged;
            }
            protection = value;
            protection.PropertyChanged += Protection_PropertyChanged;
            RaisePropertyChanged("Protection");
            RaiseChangeEvent();
        }
    }

    /// <summary>
    /// The three Protection value wrappers write through only when the text differs, so assigning
    /// the same string raises nothing.
    /// </summary>
    public string ProtectionOCPValue
    {
        get
        {
            return Protection.OCPValue;
        }
        set
        {
            if (ProtectionOCPValue != value)
            {
                Protection.OCPValue = value;
                RaisePropertyChanged("ProtectionOCPValue");
            }
        }
    }

    public string ProtectionOVPValue
    {
        get
        {
            return Protection.OVPValue;
        }
        set
        {
            if (ProtectionOVPValue != value)
            {
                Protection.OVPValue = value;
                RaisePropertyChanged("ProtectionOVPValue");
            }
        }
    }

    public string ProtectionOPPValue
    {
        get
        {
            return Protection.OPPValue;
        }
        set
        {
            if (ProtectionOPPValue != value)
            {
                Protection.OPPValue = value;
                RaisePropertyChanged("ProtectionOPPValue");
            }
        }
    }

    public override double Min => 0.0;

    public override double Max => 0.0;

    /// <summary>
    /// Used by Description and DescriptionTip, which therefore reads "Max 8 characters".
    /// </summary>
    public static int MaxDescription => 8;

    public static string Info { get; }

    public static string Name { get; }

    /// <summary>
    /// Values of eight or more characters are cut to the first eight, for example "ABCDEFGHIJ"
    /// becomes "ABCDEFGH"; shorter values are stored as given.
    /// </summary>
    public string Description
    {
        get => description;
        set
        {
            if (value.Length >= MaxDescription)
            {
                description = value.Substring(0, MaxDescription);
            }
            else
            {
                description = value;
            }
            RaisePropertyChanged("Description", raiseHasChanged: true);
        }
    }

    public static string DescriptionTip => string.Format("Max {0} characters", MaxDescription);

    public MeasurementType MeasType { get; private set; }

    public ITerminals Terminals
    {
        get => terminals;
        // FindTerminals maps the value to the instance of the same type in AllowedTerminals, or to
        // null when no such type is allowed.
        set
        {
            terminals = FindTerminals(value);
            RaisePropertyChanged("Terminals");
            RaiseChangeEvent();
        }
    }

    public ObservableCollection<ITerminals> AllowedTerminals
    {
        get => allowedTerminals;
        private set
        {
            allowedTerminals = value;
            RaisePropertyChanged("AllowedTerminals");
        }
    }

    public IOffState OffState
    {
        get => offState;
        // The off state is mapped to the allowed instance of its type, and then the off-state
        // measurement choices are rebuilt to suit it, which may also change OffStateMeas.
        set
        {
            offState = FindOffState(value);
            UpdateAllowedOffStateMeasurements(offState);
            RaisePropertyChanged("OffState");
            RaiseChangeEvent();
        }
    }

    public IOffStateMeas OffStateMeas
    {
        get => offStateMeas;
        set
        {
            offStateMeas = FindOffStateMeas(value);
            RaisePropertyChanged("OffStateMeas");
            RaiseChangeEvent();
        }
    }

    public ObservableCollection<IOffState> AllowedOffStates
    {
        get => allowedOffStates;
        private set
        {
            allowedOffStates = value;
            RaisePropertyChanged("AllowedOffStates");
        }
    }

    public ObservableCollection<IOffStateMeas> AllowedOffStateMeas
    {
        get => allowedOffStateMeas;
        private set
        {
            allowedOffStateMeas = value;
            RaisePropertyChanged("AllowedOffStateMeas");
        }
    }

    public IMath Math
    {
        get => math;
        // The new math object is set up inside BeginInit/EndInit and given the primary measurement
        // and both current ranges with raiseEvents false, so that setup is not reported as
        // separate changes.
        set
        {
            if (math != null)
            {
                math.PropertyChanged -= Math_PropertyChanged;
            }
            BeginInit();
            math = value;
            if (value != null)
            {
                math.MeasurementType = primaryMeasurement;
                math.PropertyChanged += Math_PropertyChanged;
                math.SetCurrentRange(CurrentRange, raiseEvents: false);
                math.SetVoltageRange(VoltageRange, raiseEvents: false);
            }
            EndInit();
            // Queues an empty action at ApplicationIdle and waits for it, so dispatcher work of
            // higher priority runs before the Math change is raised; with no Application the step
            // is skipped.
            Application.Current?.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(delegate
            {
            })).Wait();
            RaisePropertyChanged("Math", raiseHasChanged: true, raiseValidationRequired: true);
            RaiseChangeEvent();
        }
    }

    public MeasurementType PrimaryMeasurement
    {
        get => primaryMeasurement;
        set
        {
            // The math object follows the primary measurement type.
            primaryMeasurement = value;
            Math.MeasurementType = value;
            if (AllSorting != null)
            {
                foreach (ISorting item in AllSorting)
                {
                    Sorting.SetMeasurementType(value, primary: true);
                }
            }
            RaisePropertyChanged("PrimaryMeasurement", !initialise, !initialise, raiseValidationRequired: true);
            RaiseChangeEvent();
        }
    }

    public ObservableCollection<MeasurementType> AllowedMeasurementTypes
    {
        get => allowedMeasurementTypes;
        private set
        {
            allowedMeasurementTypes = value;
            RaisePropertyChanged("AllowedMeasurementTypes");
        }
    }

    /// <summary>
    /// Before the swap, the new sorting takes the previous sorting's primary and secondary
    /// measurement types, so a selection survives a change of sorting kind; it then gets the
    /// current ranges without raising events.
    /// </summary>
    public ISorting Sorting
    {
        get => sorting;
        set
        {
            BeginInit();
            if (sorting != null)
            {
                sorting.PropertyChanged -= Sorting_PropertyChanged;
                value.SetMeasurementType(sorting.PrimaryMeasurement, primary: true);
                value.SetMeasurementType(sorting.SecondaryMeasurement, primary: false);
            }
            sorting = value;
            if (value != null)
            {
                sorting.PropertyChanged += Sorting_PropertyChanged;
                sorting.SetCurrentRange(CurrentRange, raiseEvents: false);
                sorting.SetVoltageRange(VoltageRange, raiseEvents: false);
            }
            EndInit();
            RaisePropertyChanged("Sorting", raiseHasChanged: true, raiseValidationRequired: true);
            RaiseChangeEvent();
        }
    }

    public CurrentRange AutoMinCurrentRange
    {
        get => autoMinCurrentRange;
        // Stores the canonical instance of the chosen type and lets the derived mode apply it;
        // unlike CurrentRange, this raises no CurrentRangeChanged event.
        set
        {
            autoMinCurrentRange = FindCurrentRange(value);
            SetCurrentRange();
            RaisePropertyChanged("AutoMinCurrentRange", raiseHasChanged: true);
        }
    }

    public VoltageRange AutoMinVoltageRange
    {
        get => autoMinVoltageRange;
        set
        {
            autoMinVoltageRange = FindVoltageRange(value);
            SetVoltageRange();
            RaisePropertyChanged("AutoMinVoltageRange", raiseHasChanged: true);
        }
    }

    public CurrentRange CurrentRange
    {
        get => currentRange;
        // The range is mapped to the instance in AllCurrentRanges, so a newly constructed range
        // such as new CurrentRange200nA() becomes the shared instance; the derived mode then
        // applies it before change events fire.
        set
        {
            currentRange = FindCurrentRange(value);
            SetCurrentRange();
            RaisePropertyChanged("CurrentRange", raiseHasChanged: true);
            RaiseCurrentRangeChangeEvent();
        }
    }

    public VoltageRange VoltageRange
    {
        get => voltageRange;
        // Same order as CurrentRange: map to the instance in AllVoltageRanges, apply through
        // SetVoltageRange, then raise the property change and VoltageRangeChanged.
        set
        {
            voltageRange = FindVoltageRange(value);
            SetVoltageRange();
            RaisePropertyChanged("VoltageRange", raiseHasChanged: true);
            RaiseVoltageRangeChangeEvent();
        }
    }

    public ObservableCollection<CurrentRange> AllowedCurrentRanges
    {
        get => allowedCurrentRanges;
        private set
        {
            allowedCurrentRanges = value;
            RaisePropertyChanged("AllowedCurrentRanges");
        }
    }

    public ObservableCollection<CurrentRange> AllowedAutoCurrentRanges
    {
        get => allowedAutoCurrentRanges;
        private set
        {
            allowedAutoCurrentRanges = value;
            RaisePropertyChanged("AllowedAutoCurrentRanges");
        }
    }

    public ObservableCollection<CurrentRange> AllCurrentRanges
    {
        get => allCurrentRanges;
        private set
        {
            allCurrentRanges = value;
            RaisePropertyChanged("AllCurrentRanges");
        }
    }

    public ObservableCollection<VoltageRange> AllowedVoltageRanges
    {
        get => allowedVoltageRanges;
        private set
        {
            allowedVoltageRanges = value;
            RaisePropertyChanged("AllowedVoltageRanges");
        }
    }

    public ObservableCollection<VoltageRange> AllowedAutoVoltageRanges
    {
        get => allowedAutoVoltageRanges;
        private set
        {
            allowedAutoVoltageRanges = value;
            RaisePropertyChanged("AllowedAutoVoltageRanges");
        }
    }

    public ObservableCollection<ISorting> AllSorting
    {
        get => allSorting;
        private set
        {
            allSorting = value;
            RaisePropertyChanged("AllSorting");
        }
    }

    public ObservableCollection<VoltageRange> AllVoltageRanges
    {
        get => allVoltageRanges;
        private set
        {
            allVoltageRanges = value;
            RaisePropertyChanged("AllVoltageRanges");
        }
    }

    public void SetHasChanged()
    {
        HasChanged = true;
    }

    public MODEL_FLAG GetFileModel()
    {
        // Any model other than SMU4001 is written to file as MODEL_SMU4201.
        return (Settings.Model != Instrument.InstrumentModel.SMU4001) ? MODEL_FLAG.MODEL_SMU4201 : MODEL_FLAG.MODEL_SMU4001;
    }

    internal void RaiseValidationRequired()
    {
        RaisePropertyChanged("ValidationRequired", !initialise, !initialise);
    }

    /// <summary>
    /// Collects the text each part returns for the new instrument and concatenates it, then
    /// refilters the allowed ranges with checking on, so selections the instrument lacks are reset
    /// and reported in the returned text.
    /// </summary>
    public virtual string SetInstrument(Instrument.GenericInstrument settings)
    {
        string text = "";
        BeginInit();
        this.settings = settings;
        if (Math != null)
        {
            text += Math.SetInstrument(settings);
        }
        if (Protection != null)
        {
            text += Protection.SetInstrument(settings);
        }
        if (Sorting != null)
        {
            text += Sorting.SetInstrument(settings);
        }
        foreach (ISorting item in AllSorting)
        {
            text += item.SetInstrument(settings);
        }
        text += UpdateAllowedRanges(useableVoltageRanges, useableAutoVoltageRanges, useableCurrentRanges, useableAutoCurrentRanges, settings);
        EndInit();
        return text;
    }

    /// <summary>
    /// If the selected range is null, not allowed for this mode or not named in the instrument
    /// limits, both the range and the auto minimum go to the defaults; otherwise only the auto
    /// minimum is checked. Each reset adds one message line ending in CRLF, and an empty string
    /// means nothing changed.
    /// </summary>
    public string CheckVoltageRanges(VoltageRange defaultRange, VoltageRange defaultAutoRange, Instrument.InstrumentLimits instrumentLimits)
    {
        string text = "";
        if (VoltageRange == null || !AllowedVoltageRanges.Contains(FindVoltageRange(VoltageRange)) || !instrumentLimits.VoltageRanges.Contains(VoltageRange.Name))
        {
            text += $"{VoltageRange?.Name} not available, setting Voltage Range to {defaultRange.Name} and Auto Min Voltage Range to {defaultAutoRange.Name}\r\n";
            // Assigning through the properties runs SetVoltageRange and raises the range events.
            VoltageRange = FindVoltageRange(defaultRange);
            AutoMinVoltageRange = FindVoltageRange(defaultAutoRange);
        }
        else if (AutoMinVoltageRange == null || !AllowedAutoVoltageRanges.Contains(FindVoltageRange(AutoMinVoltageRange)) || !instrumentLimits.VoltageRanges.Contains(AutoMinVoltageRange.Name))
        {
            text = text + AutoMinVoltageRange?.Name + " not available, setting Auto Min Voltage Range to " + defaultAutoRange.Name + "\r\n";
            AutoMinVoltageRange = FindVoltageRange(defaultAutoRange);
        }
        return text;
    }

    /// <summary>
    /// Works as CheckVoltageRanges does, on the current range and its auto minimum: a bad main
    /// range resets both, and a good one leaves only the auto minimum to check.
    /// </summary>
    public string CheckCurrentRanges(CurrentRange defaultRange, CurrentRange defaultAutoRange, Instrument.InstrumentLimits instrumentLimits)
    {
        string text = "";
        if (CurrentRange == null || !AllowedCurrentRanges.Contains(FindCurrentRange(CurrentRange)) || !instrumentLimits.CurrentRanges.Contains(CurrentRange.Name))
        {
            text += $"{CurrentRange?.Name} not available, setting Current Range to {defaultRange.Name} and Auto Min Current Range to {defaultAutoRange.Name}\r\n";
            CurrentRange = FindCurrentRange(defaultRange);
            AutoMinCurrentRange = FindCurrentRange(defaultAutoRange);
        }
        else if (AutoMinCurrentRange == null || !AllowedAutoCurrentRanges.Contains(FindCurrentRange(AutoMinCurrentRange)) || !instrumentLimits.CurrentRanges.Contains(AutoMinCurrentRange.Name))
        {
            text = text + AutoMinCurrentRange?.Name + " not available, setting Auto Min Current Range to " + defaultAutoRange.Name + "\r\n";
            AutoMinCurrentRange = FindCurrentRange(defaultAutoRange);
        }
        return text;
    }

    /// <summary>
    /// Replaces every allowed list with a new empty collection and creates the full range
    /// instances, auto first, in the order UpdateAllowedRanges indexes by. Checking is off here
    /// because no range has been selected yet.
    /// </summary>
    internal void BaseBuildAllowedLists(List<string> useableVoltageRanges, List<string> useableAutoVoltageRanges, List<string> useableCurrentRanges, List<string> useableAutoCurrentRanges, bool AllowAllOffStateMeas, CHNL_MODE mode, Instrument.GenericInstrument settings)
    {
        AllowedTerminals = new ObservableCollection<ITerminals>();
        AllowedOffStates = new ObservableCollection<IOffState>();
        AllowedOffStateMeas = new ObservableCollection<IOffStateMeas>();
        AllowedMeasurementTypes = new ObservableCollection<MeasurementType>();
        AllowedCurrentRanges = new ObservableCollection<CurrentRange>();
        AllowedAutoCurrentRanges = new ObservableCollection<CurrentRange>();
        AllowedVoltageRanges = new ObservableCollection<VoltageRange>();
        AllowedAutoVoltageRanges = new ObservableCollection<VoltageRange>();
        allOffStateMeas = new ObservableCollection<IOffStateMeas>();
        AllCurrentRanges = new ObservableCollection<CurrentRange>();
        AllCurrentRanges.Add(new CurrentRangeAuto(mode));
        AllCurrentRanges.Add(new CurrentRange200nA());
        AllCurrentRanges.Add(new CurrentRange2µA());
        AllCurrentRanges.Add(new CurrentRange20µA());
        AllCurrentRanges.Add(new CurrentRange200µA());
        AllCurrentRanges.Add(new CurrentRange2mA());
        AllCurrentRanges.Add(new CurrentRange20mA());
        AllCurrentRanges.Add(new CurrentRange200mA());
        AllCurrentRanges.Add(new CurrentRange1A());
        AllCurrentRanges.Add(new CurrentRange3A());
        AllVoltageRanges = new ObservableCollection<VoltageRange>();
        AllVoltageRanges.Add(new VoltageRangeAuto(settings));
        AllVoltageRanges.Add(new VoltageRange20mV());
        AllVoltageRanges.Add(new VoltageRange200mV());
        AllVoltageRanges.Add(new VoltageRange2V());
        AllVoltageRanges.Add(new VoltageRange20V());
        AllVoltageRanges.Add(new VoltageRange200V());
        UpdateAllowedRanges(useableVoltageRanges, useableAutoVoltageRanges, useableCurrentRanges, useableAutoCurrentRanges, settings, checkRanges: false);
        allOffStateMeas.Add(new OffStateMeasOff());
        allOffStateMeas.Add(new OffStateMeasOn());
        // OffStateMeasOn is assigned through the setter, which maps it to the instance just added
        // to allOffStateMeas; when AllowAllOffStateMeas is false, the allowed off-state
        // measurement list stays empty.
        if (AllowAllOffStateMeas)
        {
            foreach (IOffStateMeas item in allOffStateMeas)
            {
                AllowedOffStateMeas.Add(item);
            }
            OffStateMeas = new OffStateMeasOn();
        }
        AllSorting = new ObservableCollection<ISorting>();
    }

    /// <summary>
    /// Makes each allowed list match the instrument limits and usable names without replacing the
    /// collection. A range is added when its name is in settings.Limits and in the usable list, or
    /// the usable list holds "All"; if it is already present and no longer allowed, its index in
    /// the All list is recorded. Auto-range types are never added to the auto minimum lists.
    /// </summary>
    internal string UpdateAllowedRanges(List<string> useableVoltageRanges, List<string> useableAutoVoltageRanges, List<string> useableCurrentRanges, List<string> useableAutoCurrentRanges, Instrument.GenericInstrument settings, bool checkRanges = true)
    {
        string text = "";
        // The auto voltage range's own settings depend on the instrument, so its shared instance
        // is updated first and its message kept.
        VoltageRangeAuto autoRange = (VoltageRangeAuto)FindVoltageRange(new VoltageRangeAuto(settings));
        text += autoRange.SetInstrument(settings);
        List<int> voltageRemovals = new List<int>();
        List<int> autoVoltageRemovals = new List<int>();
        List<int> currentRemovals = new List<int>();
        List<int> autoCurrentRemovals = new List<int>();
        int index = 0;
        foreach (CurrentRange range in AllCurrentRanges)
        {
            bool allowed = false;
            bool autoAllowed = false;
            if (settings.Limits.CurrentRanges.Contains(range.Name))
            {
                if (useableCurrentRanges.Contains(range.Name) || useableCurrentRanges.Contains("All"))
                {
                    if (!AllowedCurrentRanges.Contains(FindCurrentRange(range)))
                    {
                        AllowedCurrentRanges.Add(FindCurrentRange(range));
                    }
                    allowed = true;
                }
                if (range.GetType() != typeof(CurrentRangeAuto) && (useableAutoCurrentRanges.Contains(range.Name) || useableAutoCurrentRanges.Contains("All")))
                {
                    if (!AllowedAutoCurrentRanges.Contains(FindCurrentRange(range)))
                    {
                        AllowedAutoCurrentRanges.Add(FindCurrentRange(range));
                    }
                    autoAllowed = true;
                }
            }
            // Example: when the limits lack "3A" and 3A is currently allowed, index 9 of
            // AllCurrentRanges is recorded and removed below.
            if (!allowed && AllowedCurrentRanges.Contains(FindCurrentRange(range)))
            {
                currentRemovals.Add(index);
            }
            if (!autoAllowed && AllowedAutoCurrentRanges.Contains(FindCurrentRange(range)))
            {
                autoCurrentRemovals.Add(index);
            }
            index++;
        }
        index = 0;
        foreach (VoltageRange range in AllVoltageRanges)
        {
            bool allowed = false;
            bool autoAllowed = false;
            if (settings.Limits.VoltageRanges.Contains(range.Name))
            {
                if (useableVoltageRanges.Contains(range.Name) || useableVoltageRanges.Contains("All"))
                {
                    if (!AllowedVoltageRanges.Contains(FindVoltageRange(range)))
                    {
                        AllowedVoltageRanges.Add(FindVoltageRange(range));
                    }
                    allowed = true;
                }
                if (range.GetType() != typeof(VoltageRangeAuto) && (useableAutoVoltageRanges.Contains(range.Name) || useableAutoVoltageRanges.Contains("All")))
                {
                    if (!AllowedAutoVoltageRanges.Contains(FindVoltageRange(range)))
                    {
                        AllowedAutoVoltageRanges.Add(FindVoltageRange(range));
                    }
                    autoAllowed = true;
                }
            }
            if (!allowed && AllowedVoltageRanges.Contains(FindVoltageRange(range)))
            {
                voltageRemovals.Add(index);
            }
            if (!autoAllowed && AllowedAutoVoltageRanges.Contains(FindVoltageRange(range)))
            {
                autoVoltageRemovals.Add(index);
            }
            index++;
        }
        // The selected ranges are checked and reset before the recorded entries are removed from
        // the allowed lists.
        if (checkRanges)
        {
            text += CheckVoltageRanges(new VoltageRangeAuto(settings), new VoltageRange20mV(), settings.Limits);
            text += CheckCurrentRanges(new CurrentRangeAuto(Mode), new CurrentRange200nA(), settings.Limits);
        }
        // Removal is by recorded index; the four notifications after it let bindings refresh even
        // when the collections changed in place.
        RemoveListItems(AllowedCurrentRanges, currentRemovals);
        RemoveListItems(AllowedAutoCurrentRanges, autoCurrentRemovals);
        RemoveListItems(AllowedVoltageRanges, voltageRemovals);
        RemoveListItems(AllowedAutoVoltageRanges, autoVoltageRemovals);
        RaisePropertyChanged("AllowedVoltageRanges");
        RaisePropertyChanged("AllowedAutoVoltageRanges");
        RaisePropertyChanged("AllowedCurrentRanges");
        RaisePropertyChanged("AllowedAutoCurrentRanges");
        return text;
    }

    /// <summary>
    /// First realigns allowedOffStateMeas with allOffStateMeas by position: where the types differ
    /// the missing item is inserted, and past the end it is appended. With all = [Off, On] and
    /// allowed = [Off], On is appended. Only for OpenOffState does it then narrow the list to
    /// OffStateMeasOff and select it.
    /// </summary>
    internal void UpdateAllowedOffStateMeasurements(IOffState offstate)
    {
        int count = allOffStateMeas.Count;
        for (int i = 0; i < count; i++)
        {
            if (i < allowedOffStateMeas.Count)
            {
                if (allowedOffStateMeas[i].GetType() != allOffStateMeas[i].GetType())
                {
                    allowedOffStateMeas.Insert(i, allOffStateMeas[i]);
                }
            }
            else
            {
                allowedOffStateMeas.Add(allOffStateMeas[i]);
            }
        }
        if (offstate.GetType() != typeof(OpenOffState))
        {
            return;
        }
        IOffStateMeas measOff = null;
        count = allOffStateMeas.Count;
        for (int j = 0; j < count; j++)
        {
            IOffStateMeas candidate = allOffStateMeas[j];
            if (candidate.GetType() == typeof(OffStateMeasOff))
            {
                measOff = candidate;
            }
        }
        if (OffStateMeas.GetType() != measOff.GetType())
        {
            OffStateMeas = measOff;
        }
        // Walks backwards so RemoveAt does not shift items not yet visited.
        for (int index = allowedOffStateMeas.Count - 1; index >= 0; index--)
        {
            if (allowedOffStateMeas[index].GetType() != measOff.GetType())
            {
                allowedOffStateMeas.RemoveAt(index);
            }
        }
    }

    /// <summary>
    /// The indices refer to AllCurrentRanges; each entry is found in the target collection by
    /// IndexOf. Reverse changes the caller's list in place, and removal runs from the highest index
    /// down.
    /// </summary>
    private void RemoveListItems(ObservableCollection<CurrentRange> collection, List<int> indexes)
    {
        if (indexes.Count == 0)
        {
            return;
        }
        indexes.Reverse();
        foreach (int index in indexes)
        {
            collection.RemoveAt(collection.IndexOf(AllCurrentRanges[index]));
        }
    }

    /// <summary>
    /// Voltage twin of the method above, with indices into AllVoltageRanges.
    /// </summary>
    private void RemoveListItems(ObservableCollection<VoltageRange> collection, List<int> indexes)
    {
        if (indexes.Count == 0)
        {
            return;
        }
        indexes.Reverse();
        foreach (int index in indexes)
        {
            collection.RemoveAt(collection.IndexOf(AllVoltageRanges[index]));
        }
    }

    /// <summary>
    /// A mode counts as changed when it has been edited or is new.
    /// </summary>
    public override bool Changed()
    {
        return HasChanged || New;
    }

    /// <summary>
    /// Maps the short mode name from a saved setup to its concrete subclass, passing the instrument
    /// and sequence flag on.
    /// </summary>
    public static ManualSetupMode FromString(string name, bool sequence, Instrument.GenericInstrument settings)
    {
        // An unrecognised name returns null.
        return name switch
        {
            "SV Mode" => new SourceVoltage(settings, sequence), 
            "SC Mode" => new SourceCurrent(settings, sequence), 
            "LC Mode" => new LoadCurrent(settings, sequence), 
            "LR Mode" => new LoadResistance(settings, sequence), 
            "LP Mode" => new LoadPower(settings, sequence), 
            "MV Mode" => new MeasureVoltage(settings, sequence), 
            "MC Mode" => new MeasureCurrent(settings, sequence), 
            "MR Mode" => new MeasureResistance(settings, sequence), 
            "MHR Mode" => new MeasureHighResistance(settings, sequence), 
            _ => null, 
        };
    }

    /// <summary>
    /// Matches on exact runtime type and returns the instance held in AllCurrentRanges, or null
    /// when none matches; range selections and allowed lists are built from these instances.
    /// </summary>
    public CurrentRange FindCurrentRange(CurrentRange value)
    {
        Type type = value.GetType();
        foreach (CurrentRange allCurrentRange in AllCurrentRanges)
        {
            if (allCurrentRange.GetType() == type)
            {
                return allCurrentRange;
            }
        }
        return null;
    }

    /// <summary>
    /// Same type matching, but against AllowedTerminals, so a type that is not allowed yields null.
    /// </summary>
    public ITerminals FindTerminals(ITerminals value)
    {
        Type type = value.GetType();
        foreach (ITerminals allowedTerminal in AllowedTerminals)
        {
            if (allowedTerminal.GetType() == type)
            {
                return allowedTerminal;
            }
        }
        return null;
    }

    public VoltageRange FindVoltageRange(VoltageRange value)
    {
        Type type = value.GetType();
        foreach (VoltageRange allVoltageRange in AllVoltageRanges)
        {
            if (allVoltageRange.GetType() == type)
            {
                return allVoltageRange;
            }
        }
        return null;
    }

    /// <summary>
    /// Takes a Type rather than an instance and returns the first sorting of exactly that type in
    /// AllSorting, or null.
    /// </summary>
    public ISorting FindSorting(Type sortingType)
    {
        foreach (ISorting item in AllSorting)
        {
            if (item.GetType() == sortingType)
            {
                return item;
            }
        }
        return null;
    }

    /// <summary>
    /// Searches AllowedOffStates, not a full list, so only allowed types resolve.
    /// </summary>
    public IOffState FindOffState(IOffState value)
    {
        Type type = value.GetType();
        foreach (IOffState allowedOffState in AllowedOffStates)
        {
            if (allowedOffState.GetType() == type)
            {
                return allowedOffState;
            }
        }
        return null;
    }

    /// <summary>
    /// Searches AllowedOffStateMeas, so while an OpenOffState has narrowed that list only
    /// OffStateMeasOff resolves.
    /// </summary>
    public IOffStateMeas FindOffStateMeas(IOffStateMeas value)
    {
        Type type = value.GetType();
        foreach (IOffStateMeas allowedOffStateMea in AllowedOffStateMeas)
        {
            if (allowedOffStateMea.GetType() == type)
            {
                return allowedOffStateMea;
            }
        }
        return null;
    }

    public override bool IsValidValue(object value)
    {
        return true;
    }

    /// <summary>
    /// Copies the mode by building its setup-file record and list group, then loading a mode from
    /// that record for the given instrument and sequence flag.
    /// </summary>
    public IManualSetupMode Duplicate(bool sequence, Instrument.GenericInstrument settings)
    {
        ListGroup listGroup = new ListGroup(sequence);
        SETUP_FILE_LIST setupFile = ModeFileBuilder.BuildSetup(this, ref listGroup);
        List<double> values = new List<double>();
        // An empty list name leaves values empty; otherwise the first list item with that name has
        // its values copied element by element into a new array.
        if (setupFile.saved_config.list_name != "")
        {
            foreach (SMU.Model.Sequence.LIST item in listGroup.Items)
            {
                if (item.name == setupFile.saved_config.list_name)
                {
                    double[] copy = new double[item.values.Length];
                    for (int i = 0; i < item.values.Length; i++)
                    {
                        copy[i] = item.values[i];
                    }
                    values = copy.ToList();
                    break;
                }
            }
        }
        return ModeFileLoader.LoadSetup(setupFile, values, "LIST.CSV", settings, sequence);
    }
}

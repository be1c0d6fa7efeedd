/*
 * Models one editable sequence step made of a trigger, a delay, a DIO setup, a source mode, three
 * condition and action pairs and a repeat setting. The step subscribes to each child's
 * PropertyChanged and re-raises only "ValidationRequired" and "HasChanged" on itself, so listeners
 * can watch the step alone. Setters unhook the old child before hooking the new one, and the
 * trigger, DIO setup, conditions and actions also receive the current DIOConfig. Mode range events
 * push voltage and current ranges into the three conditions. SetInstrument, ResetHasChanged and
 * Duplicate walk the children in fixed orders, and GetIsValid checks each condition and action
 * pair.
 */
using SMU.ViewModel;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using Instrument;

namespace SMU.Model.Sequence
{
    public class SequenceStep : ModelBase
    {
        /// <summary>
        /// Backing fields for the child objects. The constructor writes dioConfig directly;
        /// everything else goes through the setters, which manage event subscriptions.
        /// </summary>
        private DIOConfig dioConfig;
        private int stepNumber;
        private string description;
        private ISequenceTrigger trigger;
        private Delay delay;
        private DIOSetup dioSetup;
        private IManualSetupMode mode;
        private ICondition cond1;
        private ICondition cond2;
        private ICondition cond3;
        private IAction action1;
        private IAction action2;
        private IAction action3;
        private Repeat repeat;

        private GenericInstrument settings;
        /// <summary>
        /// Raises "Settings" on every assignment, with no equality check. It does not pass the
        /// instrument to the children; SetInstrument does that.
        /// </summary>
        public GenericInstrument Settings { get => settings; 
            set 
            { 
                settings = value; 
                RaisePropertyChanged("Settings"); 
            } 
        }
        public SequenceStep(int stepNumber, DIOConfig dioConfig, GenericInstrument settings) 
        {
            Settings = settings;
            Description = "";
            StepNumber = stepNumber;
            Trigger = new SequenceTriggerNone();
            // The default delay is 0 in seconds.
            Delay = new Delay(0, new Second(), settings, true, false, true, true);
            // Writing the field skips the DioConfig setter, so no handler is attached to this
            // DIOConfig's PropertyChanged here. The DIO setup, conditions and actions assigned
            // below still receive it through their own setters.
            this.dioConfig = dioConfig;
            DioSetup = new DIOSetup(dioConfig, stepNumber == 1);
            Cond1 = new ConditionNone();
            Cond2 = new ConditionNone(); 
            Cond3 = new ConditionNone();
            Action1 = new ActionNone();
            Action2 = new ActionNone();
            Action3 = new ActionNone();
            Repeat = new Repeat(settings, 0);
            // Mode is assigned last because its setter immediately pushes ranges into Cond1 to
            // Cond3, which must already exist.
            Mode = new SourceVoltage(settings, true);
        }


        /// <summary>
        /// The StepNumber setter rejects step numbers above Max (25).
        /// </summary>
        public override double Min => 0;
        public override double Max => 25;
        /// <summary>
        /// Description length limit, applied by truncation in the setter.
        /// </summary>
        public int MaxDescription => 26;

        public DIOConfig DioConfig { get => dioConfig;
            set 
            {
                // A new DIOConfig is subscribed to at once and pushed to the trigger, the DIO
                // setup, the conditions and the actions. It therefore has to be non-null, and all
                // those children must already be set.
                if (dioConfig != value)
                {
                    if (dioConfig != null)
                    {
                        dioConfig.PropertyChanged -= DioConfig_PropertyChanged;
                    }
                    dioConfig = value;
                    dioConfig.PropertyChanged += DioConfig_PropertyChanged;
                    RaisePropertyChanged("DioConfig");
                    SetDIOConfig(dioConfig);
                }
            }
        }

        public int StepNumber
        {
            get => stepNumber; 
            set
            {
                // Only the upper bound is checked. A value of 26 is dropped silently, keeping the
                // old number and raising nothing, while 0 or a negative number is accepted.
                if (value <= Max)
                {
                    stepNumber = value;
                    RaisePropertyChanged("StepNumber");
                    // Name is built from the step number, so its change is announced too.
                    RaisePropertyChanged("Name", true);

                    // DioSetup is still null while the constructor sets the first step number.
                    // After that, this keeps FirstStep true for step 1 alone.
                    if (DioSetup != null)
                    {
                        DioSetup.FirstStep = value == 1;
                    }
                }
            }
        }
        public string Description { get 
            {
                // An empty stored description shows as "Step N", for example "Step 3". The stored
                // text stays empty, and that empty text is what Duplicate copies.
                if(description == "")
                {
                    return $"Step {StepNumber}";
                }
                return description;  
            }
            set
            {
                // Longer text is cut, not rejected: 30 characters keep only the first 26. A null
                // value would fail at Length.
                if(value.Length > MaxDescription)
                {
                    description = value.Substring(0, MaxDescription); 
                }
                else
                {
                    description = value;
                }
                
                RaisePropertyChanged("Description", true);
            } 
        }
        public string DescriptionTip { get => $"Description: Max {MaxDescription} characters"; }
        /// <summary>
        /// Short label such as "S 4", distinct from the description default "Step 4".
        /// </summary>
        public string Name { get => $"S {StepNumber}"; }
        public string Info { get => $"Sequence Step"; }
        public ISequenceTrigger Trigger { get => trigger; 
            set 
            { 
                // This is a reference comparison, so assigning the same instance again does
                // nothing and raises nothing.
                if(trigger != value)
                {
                    if (trigger != null)
                    {
                        trigger.PropertyChanged -= Trigger_PropertyChanged;
                    }
                    trigger = value;
                    // The new trigger receives the current DIOConfig before it is subscribed to,
                    // so anything it raises during that call does not reach this step.
                    trigger.SetDIOConfig(DioConfig);
                    trigger.PropertyChanged += Trigger_PropertyChanged;
                    RaisePropertyChanged("Trigger", true);
                }
            }
        }
        public Delay Delay { get => delay; 
            set 
            { 
                // Delay and Repeat are subscribed to but never given the DIOConfig.
                if(delay != value)
                {
                    if (delay != null)
                    {
                        delay.PropertyChanged -= Delay_PropertyChanged;
                    }
                    delay = value;
                    delay.PropertyChanged += Delay_PropertyChanged;
                    RaisePropertyChanged("Delay");
                }
            } 
        }

        public DIOSetup DioSetup { get => dioSetup;
            set 
            {
                if (dioSetup != value)
                {
                    if (dioSetup != null)
                    {
                        dioSetup.PropertyChanged -= DioSetup_PropertyChanged;
                    }
                    dioSetup = value;
                    // The incoming DIO setup receives the current DIOConfig. Its FirstStep flag is
                    // not touched here, only by the StepNumber setter.
                    dioSetup.SetDIOConfig(DioConfig);
                    dioSetup.PropertyChanged += DioSetup_PropertyChanged;
                    RaisePropertyChanged("DioSetup", true);
                }
            }
        }
        public IManualSetupMode Mode { 
            get => mode;
            set
            {
                if (mode != value)
                {
                    if (mode != null)
                    {
                        // All three handlers are removed from the old mode, so it no longer drives
                        // this step's conditions.
                        mode.CurrentRangeChanged -= OnCurrentRangeChanged;
                        mode.VoltageRangeChanged -= OnVoltageRangeChanged;
                        mode.PropertyChanged -= Mode_PropertyChanged;
                    }
                    mode = value;
                    mode.PropertyChanged += Mode_PropertyChanged;
                    mode.CurrentRangeChanged += OnCurrentRangeChanged;
                    mode.VoltageRangeChanged += OnVoltageRangeChanged;
                    // The range handlers run once straight away, so the conditions take the new
                    // mode's ranges without waiting for a range event. Voltage is pushed before
                    // current.
                    OnVoltageRangeChanged(this, EventArgs.Empty);
                    OnCurrentRangeChanged(this, EventArgs.Empty);
                    RaisePropertyChanged("Mode", true);
                }
            }
        }

        /// <summary>
        /// Ignores the sender and reads Mode.CurrentRange, so it also serves the direct call from
        /// the Mode setter. Cond1 to Cond3 must be non-null.
        /// </summary>
        private void OnCurrentRangeChanged(object sender, EventArgs e)
        {
            Cond1.SetCurrentRange(Mode.CurrentRange);
            Cond2.SetCurrentRange(Mode.CurrentRange);
            Cond3.SetCurrentRange(Mode.CurrentRange);
        }
        /// <summary>
        /// Voltage counterpart of the handler above; it pushes Mode.VoltageRange to all three
        /// conditions.
        /// </summary>
        private void OnVoltageRangeChanged(object sender, EventArgs e)
        {
            Cond1.SetVoltageRange(Mode.VoltageRange);
            Cond2.SetVoltageRange(Mode.VoltageRange);
            Cond3.SetVoltageRange(Mode.VoltageRange);
        }
        /// <summary>
        /// The three condition setters share one pattern: unhook the old condition, store the new
        /// one, push the DIOConfig, hook it, then raise. No range is pushed here, so a new
        /// condition keeps its own range until Mode next pushes one.
        /// </summary>
        public ICondition Cond1 { get => cond1; 
            set 
            {
                if (cond1 != value)
                {
                    if (cond1 != null)
                    {
                        cond1.PropertyChanged -= Cond1_PropertyChanged;
                    }
                    cond1 = value;
                    cond1.SetDIOConfig(DioConfig);
                    cond1.PropertyChanged += Cond1_PropertyChanged;
                    RaisePropertyChanged("Cond1", true);
                }
            }
        }
        public ICondition Cond2 { get => cond2;
            set
            {
                if (cond2 != value)
                {
                    if (cond2 != null)
                    {
                        cond2.PropertyChanged -= Cond2_PropertyChanged;
                    }
                    cond2 = value;
                    cond2.SetDIOConfig(DioConfig);
                    cond2.PropertyChanged += Cond2_PropertyChanged;
                    RaisePropertyChanged("Cond2", true);
                }
            }
        }
        public ICondition Cond3 { get => cond3;
            set
            {
                if (cond3 != value)
                {
                    if (cond3 != null)
                    {
                        cond3.PropertyChanged -= Cond3_PropertyChanged;
                    }
                    cond3 = value;
                    cond3.SetDIOConfig(DioConfig);
                    cond3.PropertyChanged += Cond3_PropertyChanged;
                    RaisePropertyChanged("Cond3", true);
                }
            }
        }
        /// <summary>
        /// Each action also receives the DIOConfig. SetMaxStepNum is not reapplied when an action
        /// is replaced here.
        /// </summary>
        public IAction Action1 { get => action1;
            set
            {
                if (action1 != value)
                {
                    if (action1 != null)
                    {
                        action1.PropertyChanged -= Action1_PropertyChanged;
                    }
                    action1 = value;
                    action1.SetDIOConfig(DioConfig);
                    action1.PropertyChanged += Action1_PropertyChanged;
                    RaisePropertyChanged("Action1", true);
                }
            }
        }
        public IAction Action2 { get => action2;
            set
            {
                if (action2 != value)
                {
                    if (action2 != null)
                    {
                        action2.PropertyChanged -= Action2_PropertyChanged;
                    }
                    action2 = value;
                    action2.SetDIOConfig(DioConfig);
                    action2.PropertyChanged += Action2_PropertyChanged;
                    RaisePropertyChanged("Action2", true);
                }
            }
        }
        public IAction Action3 { get => action3;
            set
            {
                if(action3 != value)
                {
                    if (action3 != null)
                    {
                        action3.PropertyChanged -= Action3_PropertyChanged;
                    }
                    action3 = value;
                    action3.SetDIOConfig(DioConfig);
                    action3.PropertyChanged += Action3_PropertyChanged;
                    RaisePropertyChanged("Action3", true);
                }
            }
        }
        public Repeat Repeat { get => repeat; 
            set 
            {
                if (repeat != value)
                {
                    if (repeat != null)
                    {
                        repeat.PropertyChanged -= Repeat_PropertyChanged;
                    }
                    repeat = value;
                    repeat.PropertyChanged += Repeat_PropertyChanged;
                    RaisePropertyChanged("Repeat");
                }
            }
        }

        /// <summary>
        /// True when the DIO setup, or any action whose exact type is ActionDIO, reports
        /// IgnoreInUse. GetType equality means a subclass of ActionDIO is not counted. For example,
        /// if Action2 is an ActionDIO with the flag set, the result is true even when the DIO
        /// setup's flag is false.
        /// </summary>
        public bool DioIgnoreInUse
        {
            get
            {
                bool res = DioSetup.IgnoreInUse;
                if(Action1.GetType() == typeof(ActionDIO))
                {
                    ActionDIO dio = (ActionDIO)Action1;
                    res |= dio.IgnoreInUse;
                }
                if (Action2.GetType() == typeof(ActionDIO))
                {
                    ActionDIO dio = (ActionDIO)Action2;
                    res |= dio.IgnoreInUse;
                }
                if (Action3.GetType() == typeof(ActionDIO))
                {
                    ActionDIO dio = (ActionDIO)Action3;
                    res |= dio.IgnoreInUse;
                }
                return res;
            }
        }

        /// <summary>
        /// Each child handler below forwards only two property names. "ValidationRequired" is
        /// re-raised with !initialise for both extra arguments, "HasChanged" is re-raised plainly,
        /// and any other name stops here.
        /// </summary>
        private void DioConfig_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ValidationRequired":
                    RaisePropertyChanged("ValidationRequired", !initialise, !initialise);
                    break;
                case "HasChanged":
                    RaisePropertyChanged("HasChanged");
                    break;
                default:
                    break;
            }
        }
        private void Trigger_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ValidationRequired":
                    RaisePropertyChanged("ValidationRequired", !initialise, !initialise);
                    break;
                case "HasChanged":
                    RaisePropertyChanged("HasChanged");
                    break;
                default:
                    break;
            }
        }
        private void Delay_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ValidationRequired":
                    RaisePropertyChanged("ValidationRequired", !initialise, !initialise);
                    break;
                case "HasChanged":
                    RaisePropertyChanged("HasChanged");
                    break;
                default:
                    break;
            }
        }
        private void DioSetup_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ValidationRequired":
                    RaisePropertyChanged("ValidationRequired", !initialise, !initialise);
                    break;
                case "HasChanged":
                    RaisePropertyChanged("HasChanged");
                    break;
                default:
                    break;
            }
        }
        private void Mode_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ValidationRequired":
                    RaisePropertyChanged("ValidationRequired", !initialise, !initialise);
                    break;
                case "HasChanged":
                    RaisePropertyChanged("HasChanged");
                    break;
                default:
                    break;
            }
        }
        private void Cond1_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ValidationRequired":
                    RaisePropertyChanged("ValidationRequired", !initialise, !initialise);
                    break;
                case "HasChanged":
                    RaisePropertyChanged("HasChanged");
                    break;
                default:
                    break;
            }
        }
        private void Cond2_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ValidationRequired":
                    RaisePropertyChanged("ValidationRequired", !initialise, !initialise);
                    break;
                case "HasChanged":
                    RaisePropertyChanged("HasChanged");
                    break;
                default:
                    break;
            }
        }
        private void Cond3_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ValidationRequired":
                    RaisePropertyChanged("ValidationRequired", !initialise, !initialise);
                    break;
                case "HasChanged":
                    RaisePropertyChanged("HasChanged");
                    break;
                default:
                    break;
            }
        }
        private void Action1_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ValidationRequired":
                    RaisePropertyChanged("ValidationRequired", !initialise, !initialise);
                    break;
                case "HasChanged":
                    RaisePropertyChanged("HasChanged");
                    break;
                default:
                    break;
            }
        }
        private void Action2_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ValidationRequired":
                    RaisePropertyChanged("ValidationRequired", !initialise, !initialise);
                    break;
                case "HasChanged":
                    RaisePropertyChanged("HasChanged");
                    break;
                default:
                    break;
            }
        }
        private void Action3_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ValidationRequired":
                    RaisePropertyChanged("ValidationRequired", !initialise, !initialise);
                    break;
                case "HasChanged":
                    RaisePropertyChanged("HasChanged");
                    break;
                default:
                    break;
            }
        }
        private void Repeat_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ValidationRequired":
                    RaisePropertyChanged("ValidationRequired", !initialise, !initialise);
                    break;
                case "HasChanged":
                    RaisePropertyChanged("HasChanged");
                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// Wraps the update in BeginInit and EndInit and stores the new settings. It then hands
        /// them to each non-null child in a fixed order and concatenates the strings they return.
        /// DioConfig and DioSetup are not given the instrument.
        /// </summary>
        public string SetInstrument(GenericInstrument settings)
        {
            this.BeginInit();
            string debugTemp = "";
            Settings = settings;

            if (Trigger != null)
            {
                // The returned strings are joined as they are, with no separator added.
                debugTemp += Trigger.SetInstrument(settings);
            }
            if(Delay != null)
            {
                debugTemp += Delay.SetInstrument(settings);
            }
            if(Mode != null)
            {
                debugTemp += Mode.SetInstrument(settings);
            }
            if (Cond1 != null)
            {
                debugTemp += Cond1.SetInstrument(settings);
            }
            if(Cond2 != null)
            {
                debugTemp += Cond2.SetInstrument(settings);
            }
            if (Cond3 != null)
            {
                debugTemp += Cond3.SetInstrument(settings);
            }
            if (Action1 != null)
            {
                debugTemp += Action1.SetInstrument(settings);
            }
            if (Action2 != null)
            {
                debugTemp += Action2.SetInstrument(settings);
            }
            if (Action3 != null)
            {
                debugTemp += Action3.SetInstrument(settings);
            }
            if(Repeat != null)
            {
                debugTemp += Repeat.SetInstrument(settings);
            }
            this.EndInit();
            return debugTemp;
        }

        public void ResetHasChanged()
        {
            // Clears this step's flag first, then the flag of each of the twelve members,
            // including the DIOConfig. There are no null checks, so every member must be set.
            HasChanged = false;

            DioConfig.ResetHasChanged();
            Trigger.ResetHasChanged();
            Delay.ResetHasChanged();
            DioSetup.ResetHasChanged();
            Mode.ResetHasChanged();
            Cond1.ResetHasChanged();
            Cond2.ResetHasChanged();
            Cond3.ResetHasChanged();
            Action1.ResetHasChanged();
            Action2.ResetHasChanged();
            Action3.ResetHasChanged();
            Repeat.ResetHasChanged();
        }

        public override string ToString()
        {
            // A fixed label; it does not include the step number or description.
            return "Sequence Step";
        }

        public override bool Changed()
        {
            return HasChanged || New;
        }

        #region Testing

        /// <summary>
        /// Pushes one DIOConfig to the eight children that take it; Delay, Mode and Repeat are left
        /// out. Called from the DioConfig setter after the field is replaced.
        /// </summary>
        private void SetDIOConfig(DIOConfig dioConfig)
        {
            Trigger.SetDIOConfig(dioConfig);
            DioSetup.SetDIOConfig(dioConfig);
            Cond1.SetDIOConfig(dioConfig);
            Cond2.SetDIOConfig(dioConfig);
            Cond3.SetDIOConfig(dioConfig);
            Action1.SetDIOConfig(dioConfig);
            Action2.SetDIOConfig(dioConfig);
            Action3.SetDIOConfig(dioConfig);
        }

        /// <summary>
        /// Passes the step count limit to the three actions only.
        /// </summary>
        public void SetMaxStepNum(int maxStepNum)
        {
            Action1.SetMaxStepNum(maxStepNum);
            Action2.SetMaxStepNum(maxStepNum);
            Action3.SetMaxStepNum(maxStepNum);
        }

        public override bool IsValidValue(object value)
        {
            // Every value passes here; the per-step check is GetIsValid.
            return true;
        }
        /// <summary>
        /// Fails for each slot whose condition is not exactly ConditionNone while its matching
        /// action is exactly ActionNone. The messages are joined with ", " and added once, prefixed
        /// by path. For example, failing slots 1 and 3 add path + "Condition 1 needs an Action,
        /// Condition 3 needs an Action". Nothing is added when every slot passes.
        /// </summary>
        public bool GetIsValid(ref List<string> ErrorMessages, string path)
        {
            bool result = true;
            string message = "";

            if(Cond1.GetType() != typeof(ConditionNone) && Action1.GetType() == typeof(ActionNone))
            {
                result = false;
                if(message != "")
                {
                    message += ", ";
                }
                message += "Condition 1 needs an Action";
            }
            if (Cond2.GetType() != typeof(ConditionNone) && Action2.GetType() == typeof(ActionNone))
            {
                result = false;
                if (message != "")
                {
                    message += ", ";
                }
                message += "Condition 2 needs an Action";
            }
            if (Cond3.GetType() != typeof(ConditionNone) && Action3.GetType() == typeof(ActionNone))
            {
                result = false;
                if (message != "")
                {
                    message += ", ";
                }
                message += "Condition 3 needs an Action";
            }
            if(message != "")
            {
                ErrorMessages.Add(path + message);
            }
            return result;
        }

        public SequenceStep Duplicate()
        {
            // The constructor builds default children, which the duplicated ones below then
            // replace. The copy gets the same step number and the same DioConfig and Settings
            // objects.
            SequenceStep result = new SequenceStep(StepNumber, DioConfig, Settings);
            // The step's own text is copied; an empty one leaves the copy to show its default
            // "Step N".
            result.Description = description;
            result.Trigger = Trigger.Duplicate();
            result.DioSetup = DioSetup.Duplicate();
            result.Delay = Delay.Duplicate();
            // Mode is set before the conditions, so its immediate range push reaches the default
            // conditions. The duplicated conditions that replace them get no range push from this
            // step.
            result.Mode = Mode.Duplicate(true, Settings);
            result.Cond1 = Cond1.Duplicate();
            result.Cond2 = Cond2.Duplicate();
            result.Cond3 = Cond3.Duplicate();
            result.Action1 = Action1.Duplicate();
            result.Action2 = Action2.Duplicate();
            result.Action3 = Action3.Duplicate();
            result.Repeat = Repeat.Duplicate();

            return result;
        }

        #endregion
    }
}

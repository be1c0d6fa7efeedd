/*
 * Presents one sequence step to the view by wrapping its SequenceStep model in eleven child view
 * models (trigger, delay, DIO setup, mode, three conditions, three actions and repeat). Each
 * child's summary text, tooltip, enabled flag and styles are exposed here as flat properties. Each
 * child's property setter subscribes its validity event to ViewModel_ValidationDone and its change
 * event to a handler here. That handler raises PropertyChanged for the matching summary properties
 * so the view re-reads them. Clicking a part runs a command that assigns that child to Details,
 * and the details panel switches only after the currently shown child passes its rules. GetIsValid
 * walks the step and every child to gather error messages under a "Step N>" path, while step
 * renumbering and the maximum step number are passed down to the three actions only.
 */
using SMU.Model.Sequence;
using Instrument;
using System.Collections.Generic;
using System.Windows;

namespace SMU.ViewModel.Sequence
{
    /// <summary>
    /// Every child view model is built from a member of the same Step object and also receives Step
    /// itself, so the children and this wrapper read and write one shared model.
    /// </summary>
    public class SequenceStepViewModel : ViewModelBase
    {
        /// <summary>
        /// Model being edited; it has to be set before any child property is assigned, because the
        /// children are built from its members and the ModeVM setter writes Step.Mode.
        /// </summary>
        private SequenceStep step;
        /// <summary>
        /// One child per part of the step; each is replaced only through its property setter, which
        /// keeps event subscriptions paired with whichever child is current.
        /// </summary>
        private SequenceTriggerViewModel triggerVM;
        private DelayViewModel delayVM;
        private DIOSetupViewModel dioSetupVM;
        private SequenceModeViewModel modeVM;
        private ConditionViewModel cond1VM;
        private ConditionViewModel cond2VM;
        private ConditionViewModel cond3VM;
        private ActionViewModel action1VM;
        private ActionViewModel action2VM;
        private ActionViewModel action3VM;
        private RepeatViewModel repeatVM;
        /// <summary>
        /// The child currently shown in the details panel, or null before any part has been opened;
        /// it changes only through the Details setter, which can refuse the change.
        /// </summary>
        private IDetails details;

        /// <summary>
        /// Last expander state passed in or applied, kept so that a ModeVM assigned later is opened
        /// or closed to match the rest.
        /// </summary>
        private bool expandersOpen;

        // constructors

        public SequenceStepViewModel(SequenceStep step, int maxStepNum, DIOConfig dioConfig, GenericInstrument settings, bool expandersOpen)
        {
            // Stored before the children are built because the ModeVM setter below reads this
            // field when it applies the expander state to the new mode child.
            this.expandersOpen = expandersOpen;

            this.Name = "Sequence Step";
            // Step goes first: every child below is constructed from one of its members, and
            // assigning ModeVM writes back into Step.Mode.
            this.Step = step;

            // Each assignment runs the property setter, which subscribes this object to the
            // child's validity and change events; conditions and actions also get their slot
            // number 1 to 3, and actions also get maxStepNum for the step numbers they may refer
            // to.
            this.TriggerVM = new SequenceTriggerViewModel(this.Step.Trigger, this.Step);
            this.DelayVM = new DelayViewModel(this.Step.Delay, this.Step);
            this.DioSetupVM = new DIOSetupViewModel(this.Step.DioSetup, this.Step, dioConfig);
            this.ModeVM = new SequenceModeViewModel(this.Step, settings, expandersOpen);
            this.Cond1VM = new ConditionViewModel(this.Step.Cond1, this.Step, 1, dioConfig);
            this.Cond2VM = new ConditionViewModel(this.Step.Cond2, this.Step, 2, dioConfig);
            this.Cond3VM = new ConditionViewModel(this.Step.Cond3, this.Step, 3, dioConfig);
            this.Action1VM = new ActionViewModel(this.Step.Action1, this.Step, 1, maxStepNum, dioConfig);
            this.Action2VM = new ActionViewModel(this.Step.Action2, this.Step, 2, maxStepNum, dioConfig);
            this.Action3VM = new ActionViewModel(this.Step.Action3, this.Step, 3, maxStepNum, dioConfig);
            this.RepeatVM = new RepeatViewModel(this.Step.Repeat, this.Step);

            // Applies the state across all eleven children, including ModeVM, which already
            // received it in its setter; the expandersOpen field is rewritten with the same value.
            this.OpenAllExpanders(expandersOpen);
        }

        // event handlers

        private void OnIsValidChanged(object sender, ViewModelUIValidationEventArgs data)
        {
            this.ViewModel_ValidationDone(sender, data);
        }

        /// <summary>
        /// Raises the four trigger-derived names so the summary text, text style, tooltip and
        /// button style are read again from TriggerVM.
        /// </summary>
        private void OnTriggerChanged(object sender, System.EventArgs e)
        {
            this.RaisePropertyChanged("Trigger");
            this.RaisePropertyChanged("TriggerTextStyle");
            this.RaisePropertyChanged("TriggerTip");
            this.RaisePropertyChanged("TriggerStyle");
        }

        /// <summary>
        /// Same four-name refresh for the delay part, all derived from DelayVM.
        /// </summary>
        private void OnDelayChanged(object sender, System.EventArgs e)
        {
            this.RaisePropertyChanged("Delay");
            this.RaisePropertyChanged("DelayTextStyle");
            this.RaisePropertyChanged("DelayTip");
            this.RaisePropertyChanged("DelayStyle");
        }

        /// <summary>
        /// Same four-name refresh for the DIO part; the names use "DIO" while the child property is
        /// DioSetupVM.
        /// </summary>
        private void OnDioSetupChanged(object sender, System.EventArgs e)
        {
            this.RaisePropertyChanged("DIO");
            this.RaisePropertyChanged("DIOTextStyle");
            this.RaisePropertyChanged("DIOTip");
            this.RaisePropertyChanged("DIOStyle");
        }

        private void OnModeChanged(object sender, System.EventArgs e)
        {

        }

        /// <summary>
        /// A condition change also changes the paired action's enabled state, because
        /// Action1Enabled returns Cond1Enabled; calling OnAction1Changed refreshes the action's
        /// text, style, tooltip and command state as well.
        /// </summary>
        private void OnCondition1Changed(object sender, System.EventArgs e)
        {
            this.RaisePropertyChanged("Condition1Tip");
            this.RaisePropertyChanged("Condition1");
            this.RaisePropertyChanged("Cond1TextStyle");
            this.RaisePropertyChanged("Cond1Enabled");
            this.RaisePropertyChanged("Cond1Style");
            this.OnAction1Changed(sender, e);
        }

        /// <summary>
        /// Same as condition 1, paired with action 2.
        /// </summary>
        private void OnCondition2Changed(object sender, System.EventArgs e)
        {
            this.RaisePropertyChanged("Condition2Tip");
            this.RaisePropertyChanged("Condition2");
            this.RaisePropertyChanged("Cond2TextStyle");
            this.RaisePropertyChanged("Cond2Enabled");
            this.RaisePropertyChanged("Cond2Style");
            this.OnAction2Changed(sender, e);
        }

        /// <summary>
        /// Same as condition 1, paired with action 3.
        /// </summary>
        private void OnCondition3Changed(object sender, System.EventArgs e)
        {
            this.RaisePropertyChanged("Condition3Tip");
            this.RaisePropertyChanged("Condition3");
            this.RaisePropertyChanged("Cond3TextStyle");
            this.RaisePropertyChanged("Cond3Enabled");
            this.RaisePropertyChanged("Cond3Style");
            this.OnAction3Changed(sender, e);
        }

        /// <summary>
        /// Runs both when the action itself changes and after any change to condition 1, since the
        /// action's enabled state follows that condition.
        /// </summary>
        private void OnAction1Changed(object sender, System.EventArgs e)
        {
            this.RaisePropertyChanged("Action1");
            this.RaisePropertyChanged("Action1Enabled");
            // Action1Command builds a new RelayCommand on each get; the re-query reaches the one
            // the view holds through the CommandManager.
            this.Action1Command.RaiseCanExecuteChanged();
            this.RaisePropertyChanged("Action1TextStyle");
            this.RaisePropertyChanged("Action1Tip");
        }

        private void OnAction2Changed(object sender, System.EventArgs e)
        {
            this.RaisePropertyChanged("Action2");
            this.RaisePropertyChanged("Action2Enabled");
            this.Action2Command.RaiseCanExecuteChanged();
            this.RaisePropertyChanged("Action2TextStyle");
            this.RaisePropertyChanged("Action2Tip");
        }

        private void OnAction3Changed(object sender, System.EventArgs e)
        {
            this.RaisePropertyChanged("Action3");
            this.RaisePropertyChanged("Action3Enabled");
            this.Action3Command.RaiseCanExecuteChanged();
            this.RaisePropertyChanged("Action3TextStyle");
            this.RaisePropertyChanged("Action3Tip");
        }

        /// <summary>
        /// RepeatEnabled is raised here too because it depends on RepeatVM.Repeat.Count, which a
        /// repeat change can move to or from zero.
        /// </summary>
        private void OnRepeatChanged(object sender, System.EventArgs e)
        {
            this.RaisePropertyChanged("Repeat");
            this.RaisePropertyChanged("RepeatTextStyle");
            this.RaisePropertyChanged("RepeatTip");
            this.RaisePropertyChanged("RepeatStyle");
            this.RaisePropertyChanged("RepeatEnabled");
        }

        #region Properties

        // overridden interface properties

        public override string this[string columnName]
        {
            // Reports no error for any column name, so per-property binding validation never flags
            // this object; errors reach the user through GetIsValid and the children's validity
            // events instead.
            get
            {
                // because I'm doing all the checking manually
                return "";
            }
        }

        // properties

        public virtual int StepNumber
        {
            get
            {
                return this.Step.StepNumber;
            }
            // Writes straight to the model with no range check and raises StepName alongside, so
            // anything bound to the name re-reads when the number changes.
            set
            {
                this.Step.StepNumber = value;
                this.RaisePropertyChanged("StepNumber");
                this.RaisePropertyChanged("StepName");
            }
        }

        public virtual string StepName
        {
            // The step's display name is the model's Description, not a separate field.
            get
            {
                return this.Step.Description;
            }
            set
            {
                this.Step.Description = value;
                this.RaisePropertyChanged("StepName");
            }
        }

        /// <summary>
        /// Summary strings come from each child's Value; the view only sees a new value when the
        /// matching On...Changed handler raises this property name.
        /// </summary>
        public virtual string Trigger { get { return this.TriggerVM.Value; } }

        public virtual string Delay { get { return this.DelayVM.Value; } }

        public virtual string DIO { get { return this.DioSetupVM.Value; } }

        public virtual string Condition1 { get { return this.Cond1VM.Value; } }

        public virtual string Condition2 { get { return this.Cond2VM.Value; } }

        public virtual string Condition3 { get { return this.Cond3VM.Value; } }

        public virtual string Action1 { get { return this.Action1VM.Value; } }

        public virtual string Action2 { get { return this.Action2VM.Value; } }

        public virtual string Action3 { get { return this.Action3VM.Value; } }

        public virtual string Repeat { get { return this.RepeatVM.Value; } }

        /// <summary>
        /// Tooltips come from each child's Info and, like the summaries, refresh only when the
        /// child's change handler raises the name.
        /// </summary>
        public string TriggerTip
        {
            get
            {
                return this.TriggerVM.Info;
            }
        }

        public string DelayTip
        {
            get
            {
                return this.DelayVM.Info;
            }
        }

        public string DIOTip
        {
            get
            {
                return this.DioSetupVM.Info;
            }
        }

        public string Condition1Tip
        {
            get
            {
                return this.Cond1VM.Info;
            }
        }

        public string Condition2Tip
        {
            get
            {
                return this.Cond2VM.Info;
            }
        }

        public string Condition3Tip
        {
            get
            {
                return this.Cond3VM.Info;
            }
        }

        public string Action1Tip
        {
            get
            {
                return this.Action1VM.Info;
            }
        }

        public string Action2Tip
        {
            get
            {
                return this.Action2VM.Info;
            }
        }

        public string Action3Tip
        {
            get
            {
                return this.Action3VM.Info;
            }
        }

        public virtual string RepeatTip
        {
            get
            {
                return this.RepeatVM.Info;
            }
        }

        public bool TriggerEnabled
        {
            get
            {
                // Compares the exact runtime type, so only a SequenceTriggerNoneViewModel counts
                // as off; any other trigger type, a subclass of it included, counts as on.
                return this.TriggerVM.Trigger.GetType() != typeof(SequenceTriggerNoneViewModel);
            }
        }

        public Style TriggerStyle
        {
            get
            {
                // Each style property looks up a named style in the application resources on every
                // read; trigger uses the diamond pair, delay the And pair, and DIO, conditions and
                // repeat the octagon pair.
                if (this.TriggerEnabled)
                {
                    return (Style)Application.Current.Resources["DiamondButtonEnabled"];
                }
                else
                {
                    return (Style)Application.Current.Resources["DiamondButtonDisabled"];
                }
            }
        }

        public Style TriggerTextStyle
        {
            get
            {
                // Text styles switch between DarkText when the part is active and LightText when
                // it is not, following the same enabled flag as the button style.
                if (this.TriggerEnabled)
                {
                    return (Style)Application.Current.Resources["DarkText"];
                }
                else
                {
                    return (Style)Application.Current.Resources["LightText"];
                }
            }
        }

        public bool DelayEnabled
        {
            get
            {
                // A delay counts as active only when Time is above zero: Time 1 gives true, while
                // Time 0 or any negative value gives false and shows the disabled style.
                return this.DelayVM.Delay.Time > 0;
            }
        }

        public Style DelayStyle
        {
            get
            {
                if (this.DelayEnabled)
                {
                    return (Style)Application.Current.Resources["AndButtonEnabled"];
                }
                else
                {
                    return (Style)Application.Current.Resources["AndButtonDisabled"];
                }
            }
        }

        public Style DelayTextStyle
        {
            get
            {
                if (this.DelayEnabled)
                {
                    return (Style)Application.Current.Resources["DarkText"];
                }
                else
                {
                    return (Style)Application.Current.Resources["LightText"];
                }
            }
        }

        public bool DIOEnabled
        {
            get
            {
                // Compares the setup's Value text to the literal "None" with ordinary string
                // equality, so only that exact text counts as off.
                return this.DioSetupVM.DIOSetup.Value != "None";
            }
        }

        public Style DIOStyle
        {
            get
            {
                if (this.DIOEnabled)
                {
                    return (Style)Application.Current.Resources["OctagonButtonEnabled"];
                }
                else
                {
                    return (Style)Application.Current.Resources["OctagonButtonDisabled"];
                }
            }
        }

        public Style DIOTextStyle
        {
            get
            {
                if (this.DIOEnabled)
                {
                    return (Style)Application.Current.Resources["DarkText"];
                }
                else
                {
                    return (Style)Application.Current.Resources["LightText"];
                }
            }
        }

        public bool Cond1Enabled
        {
            get
            {
                // Like the trigger, a condition is off only when its runtime type is exactly
                // ConditionNoneViewModel.
                return this.Cond1VM.Condition.GetType() != typeof(ConditionNoneViewModel);
            }
        }

        public bool Cond2Enabled
        {
            get
            {
                return this.Cond2VM.Condition.GetType() != typeof(ConditionNoneViewModel);
            }
        }

        public bool Cond3Enabled
        {
            get
            {
                return this.Cond3VM.Condition.GetType() != typeof(ConditionNoneViewModel);
            }
        }

        public Style Cond1Style
        {
            get
            {
                if (this.Cond1Enabled)
                {
                    return (Style)Application.Current.Resources["OctagonButtonEnabled"];
                }
                else
                {
                    return (Style)Application.Current.Resources["OctagonButtonDisabled"];
                }
            }
        }

        public Style Cond1TextStyle
        {
            get
            {
                if (this.Cond1Enabled)
                {
                    return (Style)Application.Current.Resources["DarkText"];
                }
                else
                {
                    return (Style)Application.Current.Resources["LightText"];
                }
            }
        }

        public Style Cond2Style
        {
            get
            {
                if (this.Cond2Enabled)
                {
                    return (Style)Application.Current.Resources["OctagonButtonEnabled"];
                }
                else
                {
                    return (Style)Application.Current.Resources["OctagonButtonDisabled"];
                }
            }
        }

        public Style Cond2TextStyle
        {
            get
            {
                if (this.Cond2Enabled)
                {
                    return (Style)Application.Current.Resources["DarkText"];
                }
                else
                {
                    return (Style)Application.Current.Resources["LightText"];
                }
            }
        }

        public Style Cond3Style
        {
            get
            {
                if (this.Cond3Enabled)
                {
                    return (Style)Application.Current.Resources["OctagonButtonEnabled"];
                }
                else
                {
                    return (Style)Application.Current.Resources["OctagonButtonDisabled"];
                }
            }
        }

        public Style Cond3TextStyle
        {
            get
            {
                if (this.Cond3Enabled)
                {
                    return (Style)Application.Current.Resources["DarkText"];
                }
                else
                {
                    return (Style)Application.Current.Resources["LightText"];
                }
            }
        }

        public Style RepeatStyle
        {
            get
            {
                // Repeat shares the octagon style pair with DIO and the conditions.
                if (this.RepeatEnabled)
                {
                    return (Style)Application.Current.Resources["OctagonButtonEnabled"];
                }
                else
                {
                    return (Style)Application.Current.Resources["OctagonButtonDisabled"];
                }
            }
        }

        public Style RepeatTextStyle
        {
            get
            {
                if (this.RepeatEnabled)
                {
                    return (Style)Application.Current.Resources["DarkText"];
                }
                else
                {
                    return (Style)Application.Current.Resources["LightText"];
                }
            }
        }

        public bool Action1Enabled
        {
            get
            {
                // An action is usable only while the condition in the same slot is set; this same
                // value gates Action1Command through Action1CanExecute.
                return this.Cond1Enabled;
            }
        }

        public bool Action2Enabled
        {
            get
            {
                return this.Cond2Enabled;
            }
        }

        public bool Action3Enabled
        {
            get
            {
                return this.Cond3Enabled;
            }
        }

        public Style Action1TextStyle
        {
            get
            {
                // Action text styles follow the paired condition, so an action looks greyed out
                // whenever its condition is None.
                if (this.Action1Enabled)
                {
                    return (Style)Application.Current.Resources["DarkText"];
                }
                else
                {
                    return (Style)Application.Current.Resources["LightText"];
                }
            }
        }

        public Style Action2TextStyle
        {
            get
            {
                if (this.Action2Enabled)
                {
                    return (Style)Application.Current.Resources["DarkText"];
                }
                else
                {
                    return (Style)Application.Current.Resources["LightText"];
                }
            }
        }

        public Style Action3TextStyle
        {
            get
            {
                if (this.Action3Enabled)
                {
                    return (Style)Application.Current.Resources["DarkText"];
                }
                else
                {
                    return (Style)Application.Current.Resources["LightText"];
                }
            }
        }

        public bool RepeatEnabled
        {
            get
            {
                // Any nonzero Count counts as enabled, including a negative one; only exactly zero
                // shows repeat as off.
                return this.RepeatVM.Repeat.Count != 0;
            }
        }

        // VMs

        public SequenceStep Step
        {
            get
            {
                return this.step;
            }
            // Replaces only the model reference and raises Step; the children built from the old
            // model keep pointing at it, because nothing here rebuilds them.
            set
            {
                this.step = value;
                this.RaisePropertyChanged("Step");
            }
        }

        public SequenceTriggerViewModel TriggerVM
        {
            get
            {
                return this.triggerVM;
            }
            set
            {
                // Detaches from the previous child first, removing both handlers and clearing its
                // rules, so a replaced child no longer reports into this step. The new value must
                // not be null, because the subscription below dereferences it.
                if (this.triggerVM != null)
                {
                    // A freshly built handler removes the earlier one because delegate equality
                    // compares target and method.
                    this.triggerVM.IsValidChanged -= new IsValidChangedHandler(this.ViewModel_ValidationDone);
                    this.triggerVM.TriggerChanged -= this.OnTriggerChanged;
                    this.triggerVM.ClearRules();
                }
                this.triggerVM = value;
                this.triggerVM.IsValidChanged += new IsValidChangedHandler(this.ViewModel_ValidationDone);
                this.triggerVM.TriggerChanged += this.OnTriggerChanged;
                this.RaisePropertyChanged("TriggerVM");
            }
        }

        /// <summary>
        /// Fixed to "Sequence Step" by the constructor; the private setter keeps it from being
        /// changed outside.
        /// </summary>
        public string Name
        {
            get;
            private set;
        }

        public DelayViewModel DelayVM
        {
            get
            {
                return this.delayVM;
            }
            set
            {
                // Same detach, attach and raise pattern as TriggerVM, here wired to DelayChanged.
                if (this.delayVM != null)
                {
                    this.delayVM.IsValidChanged -= new IsValidChangedHandler(this.ViewModel_ValidationDone);
                    this.delayVM.DelayChanged -= this.OnDelayChanged;
                    this.delayVM.ClearRules();
                }
                this.delayVM = value;
                this.delayVM.IsValidChanged += new IsValidChangedHandler(this.ViewModel_ValidationDone);
                this.delayVM.DelayChanged += this.OnDelayChanged;
                this.RaisePropertyChanged("DelayVM");
            }
        }

        public DIOSetupViewModel DioSetupVM
        {
            get
            {
                return this.dioSetupVM;
            }
            set
            {
                // Same pattern, wired to DIOSetupChanged.
                if (this.dioSetupVM != null)
                {
                    this.dioSetupVM.IsValidChanged -= new IsValidChangedHandler(this.ViewModel_ValidationDone);
                    this.dioSetupVM.DIOSetupChanged -= this.OnDioSetupChanged;
                    this.dioSetupVM.ClearRules();
                }
                this.dioSetupVM = value;
                this.dioSetupVM.IsValidChanged += new IsValidChangedHandler(this.ViewModel_ValidationDone);
                this.dioSetupVM.DIOSetupChanged += this.OnDioSetupChanged;
                this.RaisePropertyChanged("DioSetupVM");
            }
        }

        public SequenceModeViewModel ModeVM
        {
            get
            {
                return this.modeVM;
            }
            set
            {
                // Same detach step as the other children, wired to ModeChanged.
                if (this.modeVM != null)
                {
                    this.modeVM.IsValidChanged -= new IsValidChangedHandler(this.ViewModel_ValidationDone);
                    this.modeVM.ModeChanged -= this.OnModeChanged;
                    this.modeVM.ClearRules();
                }
                this.modeVM = value;
                this.modeVM.IsValidChanged += new IsValidChangedHandler(this.ViewModel_ValidationDone);
                this.modeVM.ModeChanged += this.OnModeChanged;
                // Unlike the other children, a new mode child is brought to the current expander
                // state, and its Mode.ModeInterface is written into Step.Mode, so the model
                // follows whichever mode child is assigned.
                this.modeVM.OpenAllExpanders(this.expandersOpen);
                this.Step.Mode = value.Mode.ModeInterface;
                this.RaisePropertyChanged("ModeVM");
            }
        }

        public ConditionViewModel Cond1VM
        {
            get
            {
                return this.cond1VM;
            }
            set
            {
                // The three condition setters differ only in their field and in which
                // OnConditionNChanged handler they attach.
                if (this.cond1VM != null)
                {
                    this.cond1VM.IsValidChanged -= new IsValidChangedHandler(this.ViewModel_ValidationDone);
                    this.cond1VM.ConditionChanged -= this.OnCondition1Changed;
                    this.cond1VM.ClearRules();
                }
                this.cond1VM = value;
                this.cond1VM.IsValidChanged += new IsValidChangedHandler(this.ViewModel_ValidationDone);
                this.cond1VM.ConditionChanged += this.OnCondition1Changed;
                this.RaisePropertyChanged("Cond1VM");
            }
        }

        public ConditionViewModel Cond2VM
        {
            get
            {
                return this.cond2VM;
            }
            set
            {
                if (this.cond2VM != null)
                {
                    this.cond2VM.IsValidChanged -= new IsValidChangedHandler(this.ViewModel_ValidationDone);
                    this.cond2VM.ConditionChanged -= this.OnCondition2Changed;
                    this.cond2VM.ClearRules();
                }
                this.cond2VM = value;
                this.cond2VM.IsValidChanged += new IsValidChangedHandler(this.ViewModel_ValidationDone);
                this.cond2VM.ConditionChanged += this.OnCondition2Changed;
                this.RaisePropertyChanged("Cond2VM");
            }
        }

        public ConditionViewModel Cond3VM
        {
            get
            {
                return this.cond3VM;
            }
            set
            {
                if (this.cond3VM != null)
                {
                    this.cond3VM.IsValidChanged -= new IsValidChangedHandler(this.ViewModel_ValidationDone);
                    this.cond3VM.ConditionChanged -= this.OnCondition3Changed;
                    this.cond3VM.ClearRules();
                }
                this.cond3VM = value;
                this.cond3VM.IsValidChanged += new IsValidChangedHandler(this.ViewModel_ValidationDone);
                this.cond3VM.ConditionChanged += this.OnCondition3Changed;
                this.RaisePropertyChanged("Cond3VM");
            }
        }

        public ActionViewModel Action1VM
        {
            get
            {
                return this.action1VM;
            }
            set
            {
                // The three action setters differ only in their field and in which
                // OnActionNChanged handler they attach.
                if (this.action1VM != null)
                {
                    this.action1VM.IsValidChanged -= new IsValidChangedHandler(this.ViewModel_ValidationDone);
                    this.action1VM.ActionChanged -= this.OnAction1Changed;
                    this.action1VM.ClearRules();
                }
                this.action1VM = value;
                this.action1VM.IsValidChanged += new IsValidChangedHandler(this.ViewModel_ValidationDone);
                this.action1VM.ActionChanged += this.OnAction1Changed;
                this.RaisePropertyChanged("Action1VM");
            }
        }

        public ActionViewModel Action2VM
        {
            get
            {
                return this.action2VM;
            }
            set
            {
                if (this.action2VM != null)
                {
                    this.action2VM.IsValidChanged -= new IsValidChangedHandler(this.ViewModel_ValidationDone);
                    this.action2VM.ActionChanged -= this.OnAction2Changed;
                    this.action2VM.ClearRules();
                }
                this.action2VM = value;
                this.action2VM.IsValidChanged += new IsValidChangedHandler(this.ViewModel_ValidationDone);
                this.action2VM.ActionChanged += this.OnAction2Changed;
                this.RaisePropertyChanged("Action2VM");
            }
        }

        public ActionViewModel Action3VM
        {
            get
            {
                return this.action3VM;
            }
            set
            {
                if (this.action3VM != null)
                {
                    this.action3VM.IsValidChanged -= new IsValidChangedHandler(this.ViewModel_ValidationDone);
                    this.action3VM.ActionChanged -= this.OnAction3Changed;
                    this.action3VM.ClearRules();
                }
                this.action3VM = value;
                this.action3VM.IsValidChanged += new IsValidChangedHandler(this.ViewModel_ValidationDone);
                this.action3VM.ActionChanged += this.OnAction3Changed;
                this.RaisePropertyChanged("Action3VM");
            }
        }

        public RepeatViewModel RepeatVM
        {
            get
            {
                return this.repeatVM;
            }
            set
            {
                // Same pattern as the others, wired to RepeatChanged.
                if (this.repeatVM != null)
                {
                    this.repeatVM.IsValidChanged -= new IsValidChangedHandler(this.ViewModel_ValidationDone);
                    this.repeatVM.RepeatChanged -= this.OnRepeatChanged;
                    this.repeatVM.ClearRules();
                }
                this.repeatVM = value;
                this.repeatVM.IsValidChanged += new IsValidChangedHandler(this.ViewModel_ValidationDone);
                this.repeatVM.RepeatChanged += this.OnRepeatChanged;
                this.RaisePropertyChanged("RepeatVM");
            }
        }

        // this one is sketchy business
        public IDetails Details
        {
            get
            {
                return this.details;
            }
            set
            {
                // check if we can switch away from the current ones
                List<string> ErrorMessages = new List<string>();
                // The switch is allowed when nothing is shown yet, or when the shown child passes
                // both CheckRules and GetIsValid with an empty path and index 1. The && stops
                // early, so GetIsValid runs only after CheckRules passes. Re-selecting the child
                // already shown goes through the same check.
                if (this.details == null || (this.details.CheckRules(ref ErrorMessages, "") && this.details.GetIsValid(ref ErrorMessages, "", 1)))
                {
                    // Setting null and raising first makes the view drop the old panel before the
                    // new one binds.
                    this.details = null;
                    this.RaisePropertyChanged("Details");
                    if (Application.Current != null)
                    {
                        // Queues an empty action at ApplicationIdle and waits for it, which lets
                        // the dispatcher finish higher-priority work for the null value, such as
                        // binding and layout, before the new value is set. This step is skipped
                        // when no Application exists, and the swap still happens.
                        Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new System.Action(() => { })).Wait();
                    }
                    this.details = value;
                    this.RaisePropertyChanged("Details");
                }
                else
                {
                    // Builds one message with each collected error on its own line: with errors
                    // "A" and "B" the text is the heading, CR LF, A, CR LF, B. Details keeps its
                    // old value on this path.
                    string errMsg = "Please fix the following error(s) before changing:";

                    foreach (string s in ErrorMessages)
                    {
                        errMsg += "\r\n" + s;
                    }

                    // Shown through the main window's dialog collection as an error box with only
                    // an OK button.
                    MessageBoxViewModel messageBox = new MessageBoxViewModel(errMsg, "Error");
                    messageBox.Buttons = MessageBoxButton.OK;
                    messageBox.Image = MessageBoxImage.Error;
                    messageBox.Show(MainWindowViewModel.Instance.Dialogs);
                }
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Each getter builds a new RelayCommand; the commands without a can-execute predicate are
        /// always enabled, and each one only assigns its child to Details.
        /// </summary>
        public MvvmHelper.RelayCommand TriggerCommand => new MvvmHelper.RelayCommand(p => this.OnTriggerCommand());

        public MvvmHelper.RelayCommand DelayCommand => new MvvmHelper.RelayCommand(p => this.OnDelayCommand());

        public MvvmHelper.RelayCommand DIOCommand => new MvvmHelper.RelayCommand(p => this.OnDIOCommand());

        public MvvmHelper.RelayCommand ModeCommand => new MvvmHelper.RelayCommand(p => this.OnModeCommand());

        public MvvmHelper.RelayCommand Cond1Command => new MvvmHelper.RelayCommand(p => this.OnCond1Command());

        public MvvmHelper.RelayCommand Cond2Command => new MvvmHelper.RelayCommand(p => this.OnCond2Command());

        public MvvmHelper.RelayCommand Cond3Command => new MvvmHelper.RelayCommand(p => this.OnCond3Command());

        /// <summary>
        /// The action commands carry a predicate, so their buttons are disabled while the condition
        /// in the same slot is None.
        /// </summary>
        public MvvmHelper.RelayCommand Action1Command => new MvvmHelper.RelayCommand(p => this.OnAction1Command(), p => this.Action1CanExecute());

        public MvvmHelper.RelayCommand Action2Command => new MvvmHelper.RelayCommand(p => this.OnAction2Command(), p => this.Action2CanExecute());

        public MvvmHelper.RelayCommand Action3Command => new MvvmHelper.RelayCommand(p => this.OnAction3Command(), p => this.Action3CanExecute());

        public MvvmHelper.RelayCommand RepeatCommand => new MvvmHelper.RelayCommand(p => this.OnRepeatCommand());

        #endregion

        #region Methods

        public void UpdateStepReferences(List<int> currentNumbers, List<int> newNumbers)
        {
            // Gives the same pair of lists to each of the three actions; how the numbers are
            // mapped is decided inside ActionViewModel.
            this.Action1VM.UpdateStepReferences(currentNumbers, newNumbers);
            this.Action2VM.UpdateStepReferences(currentNumbers, newNumbers);
            this.Action3VM.UpdateStepReferences(currentNumbers, newNumbers);
        }

        public bool IsStepReferenced(int stepNumber)
        {
            // Checks actions 1, 2 and 3 in order and returns true at the first match. For example,
            // if only Action2 refers to step 4, Action1 is asked, Action2 returns true, and
            // Action3 is never asked; false comes back only when none refers to the step.
            if (this.Action1VM.IsStepReferenced(stepNumber))
            {
                return true;
            }
            if (this.Action2VM.IsStepReferenced(stepNumber))
            {
                return true;
            }
            if (this.Action3VM.IsStepReferenced(stepNumber))
            {
                return true;
            }
            return false;
        }

        private void OnTriggerCommand()
        {
            // Every On...Command goes through the Details setter, so a click can be refused with
            // an error box while the panel now shown is invalid.
            this.Details = this.TriggerVM;
        }

        private void OnDelayCommand()
        {
            this.Details = this.DelayVM;
        }

        private void OnDIOCommand()
        {
            this.Details = this.DioSetupVM;
        }

        private void OnModeCommand()
        {
            this.Details = this.ModeVM;
        }

        private void OnCond1Command()
        {
            this.Details = this.Cond1VM;
        }

        private void OnCond2Command()
        {
            this.Details = this.Cond2VM;
        }

        private void OnCond3Command()
        {
            this.Details = this.Cond3VM;
        }

        private void OnAction1Command()
        {
            this.Details = this.Action1VM;
        }

        private void OnAction2Command()
        {
            this.Details = this.Action2VM;
        }

        private void OnAction3Command()
        {
            this.Details = this.Action3VM;
        }

        private bool Action1CanExecute()
        {
            // Read by Action1Command's predicate; it has the same value as Action1Enabled and so
            // follows condition 1.
            return this.Action1Enabled;
        }

        private bool Action2CanExecute()
        {
            return this.Action2Enabled;
        }

        private bool Action3CanExecute()
        {
            return this.Action3Enabled;
        }

        private void OnRepeatCommand()
        {
            this.Details = this.RepeatVM;
        }

        public void SetMaxStepNum(int maxStepNum)
        {
            // Only the actions received maxStepNum at construction, so only they are updated here.
            this.Action1VM.SetMaxStepNum(maxStepNum);
            this.Action2VM.SetMaxStepNum(maxStepNum);
            this.Action3VM.SetMaxStepNum(maxStepNum);
        }

        public bool GetIsValid(ref List<string> ErrorMessages, string path)
        {
            // Uses &= rather than && so every check runs even after one fails, collecting all
            // messages in one pass.
            bool retVal = true;
            // The path is a local copy with "Step N>" appended: with path "Seq>" and step 3 the
            // children see "Seq>Step 3>", and the caller's string is unchanged.
            path += string.Format("Step {0}>", this.Step.StepNumber);

            retVal &= this.CheckRules(ref ErrorMessages, path);

            // Single children get index 0, while conditions and actions get their slot number 1 to
            // 3.
            retVal &= this.TriggerVM.GetIsValid(ref ErrorMessages, path, 0);
            retVal &= this.DelayVM.GetIsValid(ref ErrorMessages, path, 0);
            retVal &= this.DioSetupVM.GetIsValid(ref ErrorMessages, path, 0);
            retVal &= this.ModeVM.GetIsValid(ref ErrorMessages, path, 0);
            retVal &= this.Cond1VM.GetIsValid(ref ErrorMessages, path, 1);
            retVal &= this.Cond2VM.GetIsValid(ref ErrorMessages, path, 2);
            retVal &= this.Cond3VM.GetIsValid(ref ErrorMessages, path, 3);
            retVal &= this.Action1VM.GetIsValid(ref ErrorMessages, path, 1);
            retVal &= this.Action2VM.GetIsValid(ref ErrorMessages, path, 2);
            retVal &= this.Action3VM.GetIsValid(ref ErrorMessages, path, 3);
            retVal &= this.RepeatVM.GetIsValid(ref ErrorMessages, path, 0);
            // The model's own check runs last, with the same path as the children.
            retVal &= this.Step.GetIsValid(ref ErrorMessages, path);

            return retVal;
        }

        public SequenceStep Duplicate()
        {
            // Returns the model object produced by Step.Duplicate, not a view model; a caller has
            // to wrap it in a new SequenceStepViewModel to show it.
            return this.Step.Duplicate();
        }

        public override void OpenAllExpanders(bool open)
        {
            // The flag is stored first so that a ModeVM assigned later matches, and then it is
            // passed to all eleven children.
            this.expandersOpen = open;

            this.TriggerVM.OpenAllExpanders(open);
            this.DelayVM.OpenAllExpanders(open);
            this.DioSetupVM.OpenAllExpanders(open);
            this.ModeVM.OpenAllExpanders(open);
            this.Cond1VM.OpenAllExpanders(open);
            this.Cond2VM.OpenAllExpanders(open);
            this.Cond3VM.OpenAllExpanders(open);
            this.Action1VM.OpenAllExpanders(open);
            this.Action2VM.OpenAllExpanders(open);
            this.Action3VM.OpenAllExpanders(open);
            this.RepeatVM.OpenAllExpanders(open);
        }

        #endregion
    }
}

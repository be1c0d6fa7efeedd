/*
 * Abstract base for the manual setup mode view models, tying each one to its model object through
 * ModeInterface. The Math and Sorting setters move the validation subscription from the old child
 * view model to the new one and push the child's model object into ModeInterface, so ModeInterface
 * must be assigned before either is set. FromString maps a mode name to a concrete view model
 * built over a new model. The DIO dialog edits a duplicate and writes it back only on OK. The five
 * expander flags raise change notifications so the detail sections can be opened or closed
 * together.
 */
using System;
using System.Collections.Generic;
using SMU.Model;
using MvvmHelper;

namespace SMU.ViewModel
{
    public abstract class ManualSetupModeViewModel : ViewModelBase, IManualSetupViewModel, IDetails
    {
        #region Properties
        public abstract bool HasChanges { get; }

        private MathViewModel math;
        private SortingViewModel sorting;
        #endregion

        #region Methods
        /// <summary>
        /// Derived modes add their error texts to ErrorMessages, with path as the prefix that
        /// locates each error.
        /// </summary>
        public abstract bool GetIsValid(ref List<string> ErrorMessages, string path, int number = 0);
        public abstract byte[] GetBinary(ref ListGroup lists, ref bool sequence);
        #endregion

        #region Relay Commands
        /// <summary>
        /// A new RelayCommand is built on every read; it can always execute because CanDIOConfig
        /// returns true.
        /// </summary>
        public RelayCommand DIOConfigCommand
        {
            get
            {
                return new RelayCommand(p =>
                {
                    OnDIOConfig();
                }, p =>
                {
                    return CanDIOConfig();
                });
            }
        }
        #endregion

        #region on Execute/Can Execute
        private void OnDIOConfig()
        {
            // The dialog works on the object returned by Duplicate, so cancelling leaves
            // ModeInterface.DIOConfig as it was.
            new SMU.ViewModel.Sequence.DIOConfigViewModel(ModeInterface.DIOConfig.Duplicate())
            {
                OnOK = sender =>
                {
                    // Allowed pins are recalculated on the edited configuration before it replaces
                    // the one held by the mode.
                    sender.DIOConfig.UpdateAllowedPins();
                    ModeInterface.DIOConfig = sender.DIOConfig;
                    sender.Close();
                },
                OnCloseRequest = sender =>
                {
                    sender.Close();
                }
            }.Show(MainWindowViewModel.Instance.Dialogs);
        }

        private bool CanDIOConfig()
        {
            return true;
        }
        #endregion

        #region IDetails, IManualSetupVM
        private bool expanderOverall;
        public bool ExpanderOverall
        {
            get { return expanderOverall; }
            set
            {
                expanderOverall = value;
                RaisePropertyChanged(nameof(ExpanderOverall));
            }
        }

        private bool expanderRange;
        public bool ExpanderRange
        {
            get { return expanderRange; }
            set
            {
                expanderRange = value;
                RaisePropertyChanged(nameof(ExpanderRange));
            }
        }

        private bool expanderSource;
        public bool ExpanderSource
        {
            get { return expanderSource; }
            set
            {
                expanderSource = value;
                RaisePropertyChanged(nameof(ExpanderSource));
            }
        }

        private bool expanderControl;
        public bool ExpanderControl
        {
            get { return expanderControl; }
            set
            {
                expanderControl = value;
                RaisePropertyChanged(nameof(ExpanderControl));
            }
        }

        private bool expanderResults;
        public bool ExpanderResults
        {
            get { return expanderResults; }
            set
            {
                expanderResults = value;
                RaisePropertyChanged(nameof(ExpanderResults));
            }
        }

        /// <summary>
        /// Derived view models can override this to expose their own model object; the Math and
        /// Sorting setters write into it.
        /// </summary>
        public virtual IManualSetupMode ModeInterface { get; set; }
        #endregion

        #region IListLoad, IManualSetupVM
        /// <summary>
        /// Unless a derived class overrides it, this returns the default value, null.
        /// </summary>
        public virtual string Value { get; }
        #endregion

        #region MathningSorting
        public MathViewModel Math
        {
            get{ return math; }
            set
            {
                // The old child is unsubscribed and its rules are cleared before the swap, so a
                // replaced child no longer reports validation to this view model.
                if(math != null)
                {
                    math.IsValidChanged -= ViewModel_ValidationDone;
                    math.ClearRules();
                }

                math = value;
                // A null value fails here, because value is dereferenced with no check.
                math.IsValidChanged += ViewModel_ValidationDone;
                ModeInterface.Math = value.Math.iMath;
                RaisePropertyChanged(nameof(Math));
            }
        }

        public SortingViewModel Sorting
        {
            get { return sorting; }
            set
            {
                if(sorting != null)
                {
                    sorting.IsValidChanged -= ViewModel_ValidationDone;
                    sorting.ClearRules();
                }

                sorting = value;
                sorting.IsValidChanged += ViewModel_ValidationDone;
                ModeInterface.Sorting = value.Sorting.iSorting;
                RaisePropertyChanged(nameof(Sorting));
            }
        }
        #endregion

        #region Load From String / Void Function
        /// <summary>
        /// An unknown name returns null, so callers must check the result. "Sequence" is built from
        /// settings with a fixed false instead of the sequence argument.
        /// </summary>
        public static IManualSetupViewModel FromString(string name, Instrument.GenericInstrument settings, bool sequence)
        {
            switch (name)
            {
                case "SV Mode":
                    return new SourceVoltageViewModel(new SourceVoltage(settings, sequence));

                case "SC Mode":
                    return new SourceCurrentViewModel(new SourceCurrent(settings, sequence));

                case "LC Mode":
                    return new LoadCurrentViewModel(new LoadCurrent(settings, sequence));

                case "LR Mode":
                    return new LoadResistanceViewModel(new LoadResistance(settings, sequence));

                case "LP Mode":
                    return new LoadPowerViewModel(new LoadPower(settings, sequence));

                case "MV Mode":
                    return new MeasureVoltageViewModel(new MeasureVoltage(settings, sequence));

                case "MC Mode":
                    return new MeasureCurrentViewModel(new MeasureCurrent(settings, sequence));

                case "MR Mode":
                    return new MeasureResistanceViewModel(new MeasureResistance(settings, sequence));

                case "MHR Mode":
                    return new MeasureHighResistanceViewModel(new MeasureHighResistance(settings, sequence));

                case "Sequence":
                    return new Sequence.SequenceViewModel(settings, false);

                default:
                    return null;
            }
        }

        public void ResetHasChanged()
        {
            ModeInterface.ResetHasChanged();
        }

        /// <summary>
        /// Each setter raises its own change notification, so every bound expander updates.
        /// </summary>
        public override void OpenAllExpanders(bool open)
        {
            ExpanderOverall = open;
            ExpanderRange = open;
            ExpanderSource = open;
            ExpanderControl = open;
            ExpanderResults = open;
        }

        #endregion
    }
}

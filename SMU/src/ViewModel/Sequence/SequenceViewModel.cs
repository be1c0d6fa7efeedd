/*
 * Edits a test sequence: keeps an observable list of step view models in the same order as the
 * model's step list, with Step as the current selection. Add, insert, duplicate, delete and
 * drag-drop change both lists together. Each of them then renumbers every step and remaps step
 * references through UpdateStepNumbers, refreshes command state through UpdateCommands and reports
 * through RaiseIsValid whether the sequence has steps. Steps added to or removed from the list
 * gain or lose the handlers that feed this class. GetBinary passes the finished model to
 * SequenceFileBuilder.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using Instrument;
using MvvmHelper;
using SMU.Model;
using SMU.Model.Sequence;

namespace SMU.ViewModel.Sequence
{
    public class SequenceViewModel : ViewModelBase, IManualSetupViewModel
    {
        private SMU.Model.Sequence.Sequence sequence;
        private ObservableCollection<SequenceStepViewModel> steps;
        private SequenceStepViewModel step;

        private GenericInstrument settings;
        /// <summary>
        /// The last requested expander state, applied to steps that Add, Insert and Duplicate
        /// create later.
        /// </summary>
        private bool expandersOpen;

        /// <summary>
        /// Constructor for new Sequence
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="expandersOpen"></param>
        public SequenceViewModel(GenericInstrument settings, bool expandersOpen)
        {
            this.expandersOpen = expandersOpen;
            this.settings = settings;
            Name = "Sequence";

            Steps = new ObservableCollection<SequenceStepViewModel>();
            // Subscribed before any step exists, so every step added later gets its property and
            // validation handlers.
            Steps.CollectionChanged += Steps_CollectionChanged;

            Sequence = new Model.Sequence.Sequence(settings);

            UpdateCommands();
        }
        /// <summary>
        /// Constructor from model
        /// </summary>
        /// <param name="sequence"></param>
        /// <param name="settings"></param>
        /// <param name="expandersOpen"></param>
        public SequenceViewModel(Model.Sequence.Sequence sequence, GenericInstrument settings, bool expandersOpen)
        {
            this.settings = settings;
            Name = "Sequence";

            Steps = new ObservableCollection<SequenceStepViewModel>();
            Steps.CollectionChanged += Steps_CollectionChanged;


            // Step view models are built in model order, so index i in Steps matches index i in
            // Sequence.Steps, which the editing methods rely on.
            foreach (SequenceStep s in sequence.Steps)
            {
                Steps.Add(new SequenceStepViewModel(s, sequence.Steps.Count, sequence.DIOConfig, settings, expandersOpen));
            }

            Sequence = sequence;

            UpdateCommands();
            // Besides opening or closing each step, this also stores the state in expandersOpen
            // for steps added later.
            OpenAllExpanders(expandersOpen);
        }

        /// <summary>
        /// Runs on every add and remove on Steps. StepDragDrop removes and reinserts the moved
        /// item, so that item passes through both branches: it loses its handlers, has ClearRules
        /// called, and then gets the handlers back.
        /// </summary>
        private void Steps_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (SequenceStepViewModel Item in e.NewItems)
                {
                    //Added Item
                    Item.PropertyChanged += Vm_PropertyChanged;
                    Item.IsValidChanged += OnIsValidChanged;
                }
            }

            if (e.OldItems != null)
            {
                foreach (SequenceStepViewModel Item in e.OldItems)
                {
                    //Removed Item
                    Item.PropertyChanged -= Vm_PropertyChanged;
                    Item.IsValidChanged -= OnIsValidChanged;
                    Item.ClearRules();
                }
            }
        }
        private void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change on a step can change what the commands allow, so command state
            // and the delete tooltip are refreshed.
            UpdateCommands();
        }
        private void OnIsValidChanged(object sender, ViewModelUIValidationEventArgs data)
        {
            ViewModel_ValidationDone(sender, data);
        }

        public override string this[string columnName] => "";
        public string Info => "The unit will execute an automatic test.";

        /// <summary>
        /// True as soon as one step model reports a change; otherwise the sequence model alone
        /// decides.
        /// </summary>
        public bool HasChanges
        {
            get
            {
                foreach (SequenceStepViewModel step in Steps)
                {
                    if (step.Step.Changed())
                    {
                        return true;
                    }
                }
                return Sequence.Changed();
            }
        }
        public Model.Sequence.Sequence Sequence
        {
            get { return sequence; }
            set
            {
                sequence = value;
                RaisePropertyChanged("Sequence");
            }
        }
        public ObservableCollection<SequenceStepViewModel> Steps
        {
            get { return steps; }
            set
            {
                steps = value;
                RaisePropertyChanged("Steps");
            }
        }
        public SequenceStepViewModel Step
        {
            get { return step; }
            set
            {
                step = value;
                UpdateCommands();
                RaisePropertyChanged("Step");
            }
        }
        public string Name { get; private set; }
        /// <summary>
        /// Tooltip for delete. When references block deletion, it lists the referring step numbers
        /// separated by commas, for example "Step is referenced by step(s): 2, 5".
        /// </summary>
        public string DeleteTip
        {
            get
            {
                if (CanDelete())
                {
                    return "Delete the selected step.";
                }
                else
                {
                    if (Step != null)
                    {
                        string StepNumbers = "";
                        foreach (SequenceStepViewModel step in Steps)
                        {
                            if (step.IsStepReferenced(Step.StepNumber))
                            {
                                if (StepNumbers != "")
                                {
                                    StepNumbers += ", ";
                                }
                                StepNumbers += string.Format("{0}", step.StepNumber);
                            }
                        }
                        return "Step is referenced by step(s): " + StepNumbers;
                    }
                    return "Please select a step first.";
                }
            }
        }

        /// <summary>
        /// Each getter builds a new RelayCommand whose can-execute test calls the matching Can
        /// method.
        /// </summary>
        public RelayCommand AddCommand
        {
            get
            {
                return new RelayCommand(p => Add(), p => CanAdd());
            }
        }
        public RelayCommand InsertCommand
        {
            get
            {
                return new RelayCommand(p => Insert(), p => CanInsert());
            }
        }
        public RelayCommand DuplicateCommand
        {
            get
            {
                return new RelayCommand(p => Duplicate(), p => CanDuplicate());
            }
        }
        public RelayCommand DeleteCommand
        {
            get
            {
                return new RelayCommand(p => Delete(), p => CanDelete());
            }
        }
        public RelayCommand DIOConfigCommand
        {
            get
            {
                return new RelayCommand(p => OnDIOConfig(), p => CanDIOConfig());
            }
        }

        /// <summary>
        /// Moves a step in the view list and the model's step list together.
        /// </summary>
        public void StepDragDrop(int stepIndex, int newPositionIndex, bool showMessages = true)
        {
            // A negative index on either side leaves both lists and the selection unchanged.
            if (stepIndex >= 0 && newPositionIndex >= 0)
            {
                SequenceStepViewModel item = Steps[stepIndex];
                Steps.RemoveAt(stepIndex);
                // The item is removed from both lists first so they stay aligned; the target
                // position is then applied to the shortened lists.
                Sequence.Steps.Remove(item.Step);

                // newPositionIndex counts positions in the list before removal, so a downward move
                // needs one less. For example, dragging index 1 to position 4 removes it, shifts
                // the following steps up and inserts it at 3.
                if (stepIndex < newPositionIndex && newPositionIndex > 0)
                {
                    --newPositionIndex;
                }

                bool DioWarning = false;
                string DioMessage = "";
                // A warning is prepared when the move takes the first step away or puts a step
                // into first place, and DioIgnoreInUse on the inspected step decides whether it is
                // shown. Both checks look at the shortened list.
                if (stepIndex == 0 && Steps.Count > 1)
                {
                    DioWarning = Steps[1].Step.DioIgnoreInUse;
                    DioMessage = "Step number 2 changed to step number 1, please check its content.";
                }
                else if (newPositionIndex == 0 && Steps.Count > 1)
                {
                    DioWarning = item.Step.DioIgnoreInUse;
                    DioMessage = string.Format("Step number {0} changed to step number 1, please check its content.", item.StepNumber);
                }

                // The step goes back in at the same index in the model and the view list, so the
                // two orders match, and the moved item becomes the selection.
                Sequence.Steps.Insert(newPositionIndex, item.Step);
                Steps.Insert(newPositionIndex, item);
                Step = item;

                // Renumbering comes after reinsertion, so the mapping of old to new numbers
                // reflects the final order.
                UpdateStepNumbers();
                UpdateCommands();
                RaiseIsValid();

                if (showMessages)
                {
                    if (DioWarning)
                    {
                        MessageBoxViewModel vm = new MessageBoxViewModel(DioMessage, "Reorder Steps")
                        {
                            Image = MessageBoxImage.Warning,
                            Buttons = MessageBoxButton.OK,
                        };
                        vm.Show(MainWindowViewModel.Instance.Dialogs);
                    }
                }
            }
        }
        public bool GetIsValid(ref List<string> ErrorMessages, string path, int number = 0)
        {
            bool valid = true;
            path += "Sequence>";

            // An empty sequence fails at once with a single message, and no rule or step checks
            // run.
            if (Steps.Count == 0 || !valid)
            {
                ErrorMessages.Add("Sequence has no steps.");
                return false;
            }

            valid &= CheckRules(ref ErrorMessages, path);
            // &= keeps the loop going after a failure, so every step adds its own messages under
            // the "Sequence>" path.
            foreach (SequenceStepViewModel step in Steps)
            {
                valid &= step.GetIsValid(ref ErrorMessages, path);
            }

            return valid;
        }

        /// <summary>
        /// Reports only whether the sequence has steps through the validation event; per-step
        /// checks stay in GetIsValid.
        /// </summary>
        void RaiseIsValid()
        {
            bool Valid = Steps.Count > 0;
            string message = "";
            if (!Valid)
            {
                message = "Sequence has no steps.";
            }
            ValidationResult vr = new ValidationResult(Valid, message);

            ViewModel_ValidationDone(this, new ViewModelUIValidationEventArgs(Valid, vr));
        }
        private void OnDIOConfig()
        {
            // The dialog edits a copy, so closing without OK leaves the sequence's DIO
            // configuration untouched. OK refreshes the copy's allowed pins before installing it.
            DIOConfigViewModel vm = new DIOConfigViewModel(Sequence.DIOConfig.Duplicate())
            {
                OnOK = (DIOConfigViewModel sender) =>
                {
                    sender.DIOConfig.UpdateAllowedPins();
                    Sequence.DIOConfig = sender.DIOConfig;
                    sender.Close();
                },
                OnCloseRequest = (DIOConfigViewModel sender) =>
                {
                    sender.Close();
                }
            };

            vm.Show(MainWindowViewModel.Instance.Dialogs);
            RaiseIsValid();
        }
        private bool CanDIOConfig()
        {
            return true;
        }
        public void ResetHasChanged()
        {
            Sequence.ResetHasChanged();
        }

        /// <summary>
        /// The same step cap also governs Duplicate and Insert.
        /// </summary>
        public bool CanAdd()
        {
            return Steps.Count < SMUConstants.MAX_SEQUENCE_MODE_STEPS;
        }
        public void Add()
        {
            if (CanAdd())
            {
                // The new step is numbered after the last one, for example 4 when three steps
                // exist.
                SequenceStep newStep = new SequenceStep(Steps.Count + 1, Sequence.DIOConfig, settings);

                // The model append and the view-model append both happen between BeginInit and
                // EndInit on the sequence model.
                Sequence.BeginInit();
                Sequence.Steps.Add(newStep);

                // Steps.Count is read before this Add, so the view model gets the same number as
                // the model step, 4 in the example above.
                Steps.Add(new SequenceStepViewModel(newStep, Steps.Count + 1, Sequence.DIOConfig, settings, expandersOpen));
                UpdateStepNumbers();

                Sequence.EndInit();
                UpdateCommands();

                RaiseIsValid();
            }
        }
        public bool CanDuplicate()
        {
            return Steps.Count < SMUConstants.MAX_SEQUENCE_MODE_STEPS && Step != null;
        }
        public void Duplicate()
        {
            if (CanDuplicate())
            {
                // The copy is appended at the end, not next to the selected step, and
                // UpdateStepNumbers then gives it the last number.
                SequenceStep newStep = Step.Duplicate();
                Sequence.Steps.Add(newStep);

                Steps.Add(new SequenceStepViewModel(newStep, Steps.Count + 1, Sequence.DIOConfig, settings, expandersOpen));
                UpdateStepNumbers();

                UpdateCommands();

                RaiseIsValid();
            }
        }
        public bool CanInsert()
        {
            return Steps.Count < SMUConstants.MAX_SEQUENCE_MODE_STEPS && Step != null;
        }
        public void Insert()
        {
            if (CanInsert())
            {
                // The new step takes the selected step's index, so it lands before the selection
                // and every later step moves down one.
                int Index = Steps.IndexOf(Step);
                // The provisional number Count + 1 is replaced by UpdateStepNumbers once the step
                // is in place.
                SequenceStep newStep = new SequenceStep(Steps.Count + 1, Sequence.DIOConfig, settings);
                Sequence.Steps.Insert(Index, newStep);

                Steps.Insert(Index, new SequenceStepViewModel(newStep, Steps.Count + 1, Sequence.DIOConfig, settings, expandersOpen));
                UpdateStepNumbers();

                UpdateCommands();

                RaiseIsValid();
            }
        }
        /// <summary>
        /// A step can't be deleted while another step references its number; references the step
        /// makes to itself don't block it.
        /// </summary>
        public bool CanDelete()
        {
            if (Step == null)
            {
                return false;
            }

            foreach (SequenceStepViewModel step in Steps)
            {
                if(step.StepNumber != Step.StepNumber)
                {
                    if (step.IsStepReferenced(Step.StepNumber))
                    {
                        return false;
                    }
                }
            }
            return Steps.Count > 0 && Step != null;
        }
        public void Delete(bool showMessages = true)
        {
            if (CanDelete())
            {
                // The step at index 1 is read before removal, while it still holds that position.
                bool DioStep = Step.Step.DioSetup.FirstStep;
                bool DioWarning = false;
                if(DioStep && Steps.Count > 1)
                {
                    DioWarning = Steps[1].Step.DioIgnoreInUse;
                }

                // Removed from the model and the view list together, so the two stay aligned; the
                // Step selection is not changed here.
                Sequence.Steps.Remove(Step.Step);
                Steps.Remove(Step);

                UpdateStepNumbers();
                UpdateCommands();

                RaiseIsValid();

                if (showMessages)
                {
                    if (DioWarning)
                    {
                        MessageBoxViewModel vm = new MessageBoxViewModel("Step number 2 changed to step number 1, please check its content.", "Delete Steps")
                        {
                            Image = MessageBoxImage.Warning,
                            Buttons = MessageBoxButton.OK,
                        };
                        vm.Show(MainWindowViewModel.Instance.Dialogs);
                    }
                }
            }
        }
        /// <summary>
        /// Builds two lists paired by position: OldStepNum holds each step's current number and
        /// NewStepNum holds the number from 1 to n it will get. After step 3 moves to the front,
        /// Old is [3,1,2] and New is [1,2,3], so old 3 pairs with new 1. After step 2 of three is
        /// deleted, Old [1,3] pairs with New [1,2].
        /// </summary>
        private void UpdateStepNumbers()
        {
            List<int> OldStepNum = new List<int>();
            List<int> NewStepNum = new List<int>();
            int stepNumber = 0;
            foreach (SequenceStepViewModel step in Steps)
            {
                stepNumber++;
                
                OldStepNum.Add(step.StepNumber);
                NewStepNum.Add(stepNumber);
            }

            // Each step receives the new maximum and the mapping before its own number changes;
            // OldStepNum was captured before any renumbering, so the mapping stays consistent.
            for (int i = 0; i < Steps.Count; i++)
            {
                Steps[i].SetMaxStepNum(stepNumber);
                Steps[i].UpdateStepReferences(OldStepNum, NewStepNum);
                Steps[i].StepNumber = i + 1;
            }
            RaisePropertyChanged("DeleteTip");
        }
        /// <summary>
        /// Called after every edit, selection change and step property change. DIOConfigCommand is
        /// not included, and its can-execute test always returns true.
        /// </summary>
        private void UpdateCommands()
        {
            RaisePropertyChanged("DeleteTip");
            DeleteCommand.RaiseCanExecuteChanged();
            AddCommand.RaiseCanExecuteChanged();
            InsertCommand.RaiseCanExecuteChanged();
            DuplicateCommand.RaiseCanExecuteChanged();
        }

        public IManualSetupMode ModeInterface
        {
            get => sequence;
            set
            {
                // Only an exact Sequence type replaces the model; any other mode is ignored.
                if (value.GetType() == typeof(Model.Sequence.Sequence))
                {
                    Sequence = (Model.Sequence.Sequence)value;
                    RaisePropertyChanged("ModeInterface");
                }
            }
        }
        public string Value => "Sequence";
        public byte[] GetBinary(ref ListGroup lists, ref bool sequence)
        {
            // Tells the caller that this binary is a sequence. lists is passed by reference to the
            // builder together with the model.
            sequence = true;
            return SequenceFileBuilder.BuildFile(Sequence, ref lists);
        }
        public override void OpenAllExpanders(bool open)
        {
            // Stored so that steps created afterwards open or close their expanders the same way.
            expandersOpen = open;
            foreach (SequenceStepViewModel step in Steps)
            {
                step.OpenAllExpanders(open);
            }
        }
    }
}

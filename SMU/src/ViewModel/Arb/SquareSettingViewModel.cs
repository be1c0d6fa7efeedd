/*
 * Edits one square-wave step of the arbitrary waveform as a dialog view model over a
 * Model.SquareStep. One cycle lasts Amplitude1Time plus Amplitude2Time. NumCycles is recomputed as
 * Time divided by that sum whenever any of the three times changes, and also when an existing step
 * is opened. Other values pass straight through to the model. Insert, update and add require a
 * positive duration and hand this view model to the owner callback, or close the dialog if none is
 * set.
 */
using Instrument;
using MvvmHelper;
using System;
using System.Windows.Input;

namespace SMU.ViewModel.Arb
{
    public class SquareSettingViewModel: ArbStepViewModelBase
    {
        #region 変数
        /// <summary>
        /// The square step under edit; each bound property reads or writes it.
        /// </summary>
        private Model.SquareStep stepParams;
        #endregion //変数

        #region メソッド
        /// <summary>
        /// New-step mode raises no RepeatCount or NumCycles notification, unlike the edit
        /// constructors.
        /// </summary>
        public SquareSettingViewModel()
        {
            stepParams = new Model.SquareStep();
            IsEdit = false;

            RaisePropertyChanged("IsEdit");
            RaisePropertyChanged("IsNotEdit");
        }

        public SquareSettingViewModel(Model.SquareStep stepStep)
        {
            stepParams = stepStep;
            IsEdit = true;

            // Runs before the notifications and replaces the NumCycles stored in the given step
            // with one derived from its times.
            UpdateNumCycles();

            RaisePropertyChanged("IsEdit");
            RaisePropertyChanged("IsNotEdit");

            RaisePropertyChanged("Amplitude1");
            RaisePropertyChanged("Amplitude2");
            RaisePropertyChanged("Amplitude1Time");
            RaisePropertyChanged("Time");
            RaisePropertyChanged("StartPhase");
            RaisePropertyChanged("Amplitude2Time");
            RaisePropertyChanged("Name");

            RaisePropertyChanged("RepeatCount");
        }
        public SquareSettingViewModel(Model.SquareStep stepStep, bool isEdit)
        {
            stepParams = stepStep;
            IsEdit = isEdit;
            // Whatever isEdit is, NumCycles is recalculated from the step's times as soon as it is
            // wrapped.
            UpdateNumCycles();

            RaisePropertyChanged("IsEdit");
            RaisePropertyChanged("IsNotEdit");

            RaisePropertyChanged("Amplitude1");
            RaisePropertyChanged("Amplitude2");
            RaisePropertyChanged("Amplitude1Time");
            RaisePropertyChanged("Time");
            RaisePropertyChanged("StartPhase");
            RaisePropertyChanged("Amplitude2Time");
            RaisePropertyChanged("Name");

            RaisePropertyChanged("RepeatCount");
        }
        #endregion //メソッド

        #region プロパティ

        #region コマンド
        /// <summary>
        /// Enabled only while the model's GetDuration is above zero; a new command is created on
        /// each read.
        /// </summary>
        public ICommand InsertStep
        {
            get { return new RelayCommand(p => InsertStepExecute(), p => CanInsertStepExecute()); }
        }
        void InsertStepExecute()
        {
            stepParams.InsertStep = true;
            Insert();
        }
        bool CanInsertStepExecute()
        {
            return stepParams.GetDuration() > 0;
        }

        public ICommand UpdateStep
        {
            get { return new RelayCommand(p => UpdateStepExecute(), p => CanUpdateStepExecute()); }
        }
        void UpdateStepExecute()
        {
            // Update sets InsertStep true, as insert does, and then calls OnUpdate.
            stepParams.InsertStep = true;
            Update();
        }
        bool CanUpdateStepExecute()
        {
            return stepParams.GetDuration() > 0;
        }

        public ICommand AddStep
        {
            get { return new RelayCommand(p => AddStepExecute(), p => CanAddStepExecute()); }
        }
        void AddStepExecute()
        {
            // Add leaves InsertStep as the model already has it.
            Append();
        }
        bool CanAddStepExecute()
        {
            return stepParams.GetDuration() > 0;
        }

        /// ダイアログのキャンセルボタン
        public ICommand CancelStep { get { return new RelayCommand(p => CancelExecute(), p => CanCancelExecute()); } }
        void CancelExecute()
        {
            RequestClose();
        }
        bool CanCancelExecute()
        {
            return true;
        }
        #endregion // コマンド

        #region コールバック
        /// <summary>
        /// Owner hooks taking this view model. A null hook makes its command close the dialog
        /// instead.
        /// </summary>
        public Action<SquareSettingViewModel> OnInsert { get; set; }
        public Action<SquareSettingViewModel> OnUpdate { get; set; }
        public Action<SquareSettingViewModel> OnAppend { get; set; }
        #endregion //コールバック

        #region モデルパラメータ
        public double Amplitude1
        {
            get { return stepParams.Amplitude1; }
            set
            {
                stepParams.Amplitude1 = value;
            }
        }
        public double Amplitude2
        {
            get { return stepParams.Amplitude2; }
            set
            {
                stepParams.Amplitude2 = value;
            }
        }
        public double Amplitude1Time
        {
            get { return stepParams.Amplitude1Time; }
            set
            {
                stepParams.Amplitude1Time = value;
                // The cycle length has changed, so the cycle count is refreshed.
                UpdateNumCycles();
            }
        }
        public double Time
        {
            get { return stepParams.Time; }
            set
            {
                stepParams.Time = value;
                UpdateNumCycles();
            }
        }
        /// <summary>
        /// Stored in the model, but overwritten whenever Time, Amplitude1Time or Amplitude2Time is
        /// set.
        /// </summary>
        public double NumCycles
        {
            get { return stepParams.NumCycles; }
            set
            {
                stepParams.NumCycles = value;
            }
        }
        public double StartPhase
        {
            get { return stepParams.StartPhase; }
            set
            {
                stepParams.StartPhase = value;
            }
        }
        public double Amplitude2Time
        {
            get { return stepParams.Amplitude2Time; }
            set
            {
                stepParams.Amplitude2Time = value;
                UpdateNumCycles();
            }
        }
        public string Name
        {
            get { return stepParams.Name; }
            set
            {
                stepParams.Name = value;
            }
        }

        public int RepeatCount
        {
            get { return stepParams.RepeatCount; }
            set
            {
                stepParams.RepeatCount = value;
            }
        }
        public Model.SquareStep StepParams
        {
            get { return stepParams; }
            set { stepParams = value; }
        }

        /// <summary>
        /// Cycle count is the total time over one high-plus-low period. Time 1 with Amplitude1Time
        /// 0.2 and Amplitude2Time 0.3 gives 2 cycles.
        /// </summary>
        private void UpdateNumCycles()
        {
            // All operands are double. If both level times are zero, the result is infinity, or
            // NaN when Time is also zero.
            NumCycles = Time / (Amplitude1Time + Amplitude2Time);
            RaisePropertyChanged("NumCycles");
        }

        #endregion //モデルパラメータ
        #endregion プロパティ

        #region 追加編集時のコールバック

        /// <summary>
        /// With a callback, the owner receives this view model; without one, Close raises
        /// DialogClosing.
        /// </summary>
        protected virtual void Insert()
        {
            if (OnInsert != null)
            {
                OnInsert(this);
            }
            else
            {
                Close();
            }
        }

        protected virtual void Append()
        {
            if (OnAppend != null)
            {
                OnAppend(this);
            }
            else
            {
                Close();
            }
        }

        protected virtual void Update()
        {
            if (OnUpdate != null)
            {
                OnUpdate(this);
            }
            else
            {
                Close();
            }
        }

        #endregion 追加編集時のコールバック

        #region event
        #endregion // event
    }
}

/*
 * Edits one sawtooth step of the arbitrary waveform as a dialog view model over a Model.SawStep.
 * Bound properties pass values straight into the model, except Period, which is shown as the
 * reciprocal of the stored Frequency. Changing Period or Time recomputes NumCycles as Time divided
 * by Period and notifies the view, so the cycle count follows the timing. The insert, update and
 * add commands are enabled only while the model's duration is positive. Each of them hands this
 * view model to the owner callback, or closes the dialog if none is set.
 */
using Instrument;
using MvvmHelper;
using System;
using System.Windows.Input;

namespace SMU.ViewModel.Arb
{
    internal class SawSettingViewModel: ArbStepViewModelBase
    {
        #region 変数
        /// <summary>
        /// The sawtooth step under edit; every bound property reads or writes it.
        /// </summary>
        private Model.SawStep stepParams;
        #endregion //変数

        #region メソッド
        public SawSettingViewModel()
        {
            stepParams = new Model.SawStep();
            IsEdit = false;

            RaisePropertyChanged("IsEdit");
            RaisePropertyChanged("IsNotEdit");
            RaisePropertyChanged("RepeatCount");
        }

        /// <summary>
        /// Edit mode notifies every bound value, including Period, which is derived from Frequency
        /// rather than stored.
        /// </summary>
        public SawSettingViewModel(Model.SawStep stepStep)
        {
            stepParams = stepStep;
            IsEdit = true;

            RaisePropertyChanged("IsEdit");
            RaisePropertyChanged("IsNotEdit");

            RaisePropertyChanged("Amplitude");
            RaisePropertyChanged("Offset");
            RaisePropertyChanged("Period");
            RaisePropertyChanged("Time");
            RaisePropertyChanged("StartPhase");
            RaisePropertyChanged("NumCycles");
            RaisePropertyChanged("Name");
            RaisePropertyChanged("RepeatCount");
        }
        /// <summary>
        /// Lets the caller open an existing step with IsEdit set either way.
        /// </summary>
        public SawSettingViewModel(Model.SawStep stepStep, bool isEdit)
        {
            stepParams = stepStep;
            IsEdit = isEdit;

            RaisePropertyChanged("IsEdit");
            RaisePropertyChanged("IsNotEdit");

            RaisePropertyChanged("Amplitude");
            RaisePropertyChanged("Offset");
            RaisePropertyChanged("Period");
            RaisePropertyChanged("Time");
            RaisePropertyChanged("StartPhase");
            RaisePropertyChanged("NumCycles");
            RaisePropertyChanged("Name");
            RaisePropertyChanged("RepeatCount");
        }
        #endregion //メソッド

        #region プロパティ

        #region コマンド
        /// <summary>
        /// Enabled only while GetDuration is above zero. The command object is rebuilt on each
        /// read, so the check always uses the current model.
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
            // Update sets InsertStep true, the same as insert, before OnUpdate runs.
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
            // Unlike insert and update, add does not touch InsertStep, so the model keeps whatever
            // value it already holds.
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
        /// Owner callbacks. A null one makes its command close the dialog without passing the step
        /// anywhere.
        /// </summary>
        public Action<SawSettingViewModel> OnInsert { get; set; }
        public Action<SawSettingViewModel> OnUpdate { get; set; }
        public Action<SawSettingViewModel> OnAppend { get; set; }
        #endregion //コールバック

        #region モデルパラメータ
        public double Amplitude
        {
            get { return stepParams.Amplitude; }
            set
            {
                stepParams.Amplitude = value;
            }
        }
        public double Offset
        {
            get { return stepParams.Offset; }
            set
            {
                stepParams.Offset = value;
            }
        }
        public double Period
        {
            get
            {
                // Period is not stored. It is read back as 1 / Frequency, so a frequency of 50
                // shows as 0.02.
                return 1 / stepParams.Frequency;
            }
            set
            {
                // A zero or negative period is replaced by 1 before the reciprocal is taken. For
                // example, entering 0.02 stores a frequency of 50, and entering -3 stores 1.
                if( value <= 0 ) { value = 1; }
                stepParams.Frequency = 1.0 / value;
                UpdateNumCycles();
            }
        }
        public double Time
        {
            get { return stepParams.Time; }
            set
            {
                stepParams.Time = value;
                // Keeps NumCycles in line with the new duration.
                UpdateNumCycles();
            }
        }
        /// <summary>
        /// Recomputes the cycle count from the current getters. Time 0.1 with Period 0.02 gives 5
        /// cycles, and Time 0.03 gives 1.5, so fractional cycles are kept.
        /// </summary>
        private void UpdateNumCycles()
        {
            NumCycles = Time/Period;
            RaisePropertyChanged("NumCycles");
        }
        public double StartPhase
        {
            get { return stepParams.StartPhase; }
            set
            {
                stepParams.StartPhase = value;
            }
        }
        /// <summary>
        /// A count typed here is overwritten the next time Time or Period changes.
        /// </summary>
        public double NumCycles
        {
            get { return stepParams.NumCycles; }
            set
            {
                stepParams.NumCycles = value;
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
        public Model.SawStep StepParams
        {
            get { return stepParams; }
            set { stepParams = value; }
        }
        #endregion //モデルパラメータ
        #endregion プロパティ

        #region 追加編集時のコールバック

        /// <summary>
        /// Each of the three hooks below either passes this view model to its owner callback or
        /// raises DialogClosing through Close.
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

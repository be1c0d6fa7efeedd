/*
 * Edits one StepStep entry of the arbitrary waveform sequence as a dialog view model: start and
 * end amplitude, delay, end time, name and repeat count. All of these are written straight into
 * the model, and no value is derived here. Insert, update and add are enabled only while the
 * model's GetDuration is positive. Each of them passes this view model to the owner callback, or
 * closes the dialog when no callback is set. Cancel goes through the base close request.
 */
using MvvmHelper;
using System;
using System.Windows.Input;

namespace SMU.ViewModel.Arb
{
    internal class StepSettingViewModel: ArbStepViewModelBase
    {
        #region 変数
        /// <summary>
        /// The step being edited. The bound setters change it at once, before any command runs.
        /// </summary>
        private Model.StepStep stepParams;
        #endregion //変数

        #region メソッド
        /// <summary>
        /// New-step mode starts from a fresh model with IsEdit false.
        /// </summary>
        public StepSettingViewModel()
        {
            stepParams = new Model.StepStep();
            IsEdit = false;

            RaisePropertyChanged("IsEdit");
            RaisePropertyChanged("IsNotEdit");
            RaisePropertyChanged("RepeatCount");
        }
        /// <summary>
        /// Edit mode wraps the given step, sets IsEdit true and notifies each bound value so the
        /// view shows the step.
        /// </summary>
        public StepSettingViewModel(Model.StepStep stepStep)
        {
            stepParams = stepStep;
            IsEdit = true;

            RaisePropertyChanged("IsEdit");
            RaisePropertyChanged("IsNotEdit");
            RaisePropertyChanged("StartAmplitude");
            RaisePropertyChanged("EndAmplitude");
            RaisePropertyChanged("Delay");
            RaisePropertyChanged("EndTime");
            RaisePropertyChanged("Name");
            RaisePropertyChanged("RepeatCount");
        }
        /// <summary>
        /// Same as the edit constructor, but the caller decides IsEdit.
        /// </summary>
        public StepSettingViewModel(Model.StepStep stepStep, bool isEdit)
        {
            stepParams = stepStep;
            IsEdit = isEdit;

            RaisePropertyChanged("IsEdit");
            RaisePropertyChanged("IsNotEdit");
            RaisePropertyChanged("StartAmplitude");
            RaisePropertyChanged("EndAmplitude");
            RaisePropertyChanged("Delay");
            RaisePropertyChanged("EndTime");
            RaisePropertyChanged("Name");
            RaisePropertyChanged("RepeatCount");
        }
        #endregion //メソッド

        #region プロパティ

        /// <summary>
        /// Built anew on each read. CanExecute checks the current model, so a zero-length step
        /// cannot be inserted.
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

        #region コマンド
        public ICommand UpdateStep
        {
            get { return new RelayCommand(p => UpdateStepExecute(), p => CanUpdateStepExecute()); }
        }
        void UpdateStepExecute()
        {
            // Update sets InsertStep true, the same as insert, before handing off to OnUpdate.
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
            // Add does not touch InsertStep, so the model keeps its existing value.
            Append();
        }
        bool CanAddStepExecute()
        {
            return stepParams.GetDuration() > 0;
        }

        /// ダイアログのキャンセルボタン
        public ICommand CancelStep { get { return new RelayCommand(p => CancelExecute(), p => CanCancelExecute()); } }
        /// <summary>
        /// Cancel goes to RequestClose; edits already made through the setters stay in the model.
        /// </summary>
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
        /// Owner callbacks receiving this view model. If one is null, its command just closes the
        /// dialog.
        /// </summary>
        public Action<StepSettingViewModel> OnInsert { get; set; }
        public Action<StepSettingViewModel> OnUpdate { get; set; }
        public Action<StepSettingViewModel> OnAppend { get; set; }
        #endregion //コールバック

        #region モデルパラメータ
        /// <summary>
        /// These setters write straight into the model and raise no change notification.
        /// </summary>
        public double StartAmplitude
        {
            get { return stepParams.StartAmplitude; }
            set {
                stepParams.StartAmplitude = value;
            }
        }
        public double EndAmplitude
        {
            get { return stepParams.EndAmplitude; }
            set {
                stepParams.EndAmplitude = value;
            }
        }
        public double Delay
        {
            get { return stepParams.Delay; }
            set {
                stepParams.Delay = value;
            }
        }
        public double EndTime
        {
            get { return stepParams.EndTime; }
            set {
                stepParams.EndTime = value;
            }
        }
        public string Name
        {
            get { return stepParams.Name; }
            set {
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
        /// <summary>
        /// Replacing the model here sends no notification, so bound fields are not refreshed.
        /// </summary>
        public Model.StepStep StepParams
        {
            get { return stepParams; }
            set { stepParams = value; }
        }
        #endregion //モデルパラメータ
        #endregion プロパティ

        #region 追加編集時のコールバック

        /// <summary>
        /// Insert, Append and Update share one rule: call the owner's callback if set, otherwise
        /// raise DialogClosing through Close.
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

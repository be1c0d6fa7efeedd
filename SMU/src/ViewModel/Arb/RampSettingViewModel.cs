/*
 * Edits one ramp step of the arbitrary waveform as a dialog view model over a Model.RampStep. Each
 * bound property reads and writes that model object directly, so the model changes as the user
 * types, before any button is pressed. The insert, update and add commands are enabled only while
 * the model reports a positive duration. Each of them sets InsertStep and then passes this whole
 * view model to the matching owner callback, or closes the dialog when no callback is set.
 */
using MvvmHelper;
using System;
using System.Windows.Input;

namespace SMU.ViewModel.Arb
{
    class RampSettingViewModel: ArbStepViewModelBase
    {
        #region 変数
        /// <summary>
        /// The step being edited. In the edit constructors it is the object the caller passed in,
        /// and every bound property reads and writes it.
        /// </summary>
        private Model.RampStep stepParams;
        #endregion //変数

        #region メソッド
        /// <summary>
        /// New-step mode starts from a fresh model and leaves IsEdit false, so IsNotEdit reads
        /// true.
        /// </summary>
        public RampSettingViewModel()
        {
            stepParams = new Model.RampStep();
            IsEdit = false;

            RaisePropertyChanged("IsEdit");
            RaisePropertyChanged("IsNotEdit");
            RaisePropertyChanged("RepeatCount");
        }
        /// <summary>
        /// Edit mode wraps the given step, sets IsEdit true and then notifies every bound property
        /// so the view reads the step's values.
        /// </summary>
        public RampSettingViewModel(Model.RampStep stepStep)
        {
            stepParams = stepStep;
            IsEdit = true;

            RaisePropertyChanged("IsEdit");
            RaisePropertyChanged("IsNotEdit");

            RaisePropertyChanged("StartAmplitude");
            RaisePropertyChanged("EndAmplitude");
            RaisePropertyChanged("Delay");
            RaisePropertyChanged("RiseTime");
            RaisePropertyChanged("EndTime");
            RaisePropertyChanged("Name");

            RaisePropertyChanged("RepeatCount");
       }
        /// <summary>
        /// Same as the edit constructor, except that the caller chooses the mode, so an existing
        /// step can also be opened in new-step mode.
        /// </summary>
        public RampSettingViewModel(Model.RampStep stepStep, bool isEdit)
        {
            stepParams = stepStep;
            IsEdit = isEdit;

            RaisePropertyChanged("IsEdit");
            RaisePropertyChanged("IsNotEdit");

            RaisePropertyChanged("StartAmplitude");
            RaisePropertyChanged("EndAmplitude");
            RaisePropertyChanged("Delay");
            RaisePropertyChanged("RiseTime");
            RaisePropertyChanged("EndTime");
            RaisePropertyChanged("Name");

            RaisePropertyChanged("RepeatCount");
        }
        #endregion //メソッド

        #region プロパティ

        #region コマンド
        /// <summary>
        /// A new RelayCommand is built on every read. Its CanExecute asks the model for its
        /// duration each time, so a step of zero or negative length cannot be inserted.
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
            // Update sets the same InsertStep value as insert; what then happens to the step is
            // left to the OnUpdate callback.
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
            // Add clears the flag, so the model no longer carries true from an earlier insert or
            // update.
            stepParams.InsertStep = false;
            Append();
        }
        bool CanAddStepExecute()
        {
            return stepParams.GetDuration() > 0;
        }

        /// ダイアログのキャンセルボタン
        public ICommand CancelStep { get { return new RelayCommand(p => CancelExecute(), p => CanCancelExecute()); } }
        /// <summary>
        /// Cancel always reaches RequestClose and leaves the model as the bound setters have
        /// already changed it.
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
        /// Owner hooks. Each receives this view model, and StepParams gives access to the edited
        /// step. When a hook is null, its command just closes the dialog.
        /// </summary>
        public Action<RampSettingViewModel> OnInsert { get; set; }
        public Action<RampSettingViewModel> OnUpdate { get; set; }
        public Action<RampSettingViewModel> OnAppend { get; set; }
        #endregion //コールバック

        #region モデルパラメータ
        /// <summary>
        /// The setters in this region write straight into the model and raise no change
        /// notification of their own.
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
        public double RiseTime
        {
            get { return stepParams.RiseTime; }
            set {
                stepParams.RiseTime = value;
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
        /// Replacing the model here raises no notification, so bound fields keep showing the old
        /// values until they are read again.
        /// </summary>
        public Model.RampStep StepParams
        {
            get { return stepParams; }
            set { stepParams = value; }
        }
        #endregion //モデルパラメータ
        #endregion プロパティ

        #region 追加編集時のコールバック

        /// <summary>
        /// Insert, Append and Update share one rule. They hand this view model to the owner if a
        /// callback exists; otherwise they raise DialogClosing through Close.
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

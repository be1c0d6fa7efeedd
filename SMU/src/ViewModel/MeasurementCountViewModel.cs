/*
 * Binds one MeasurementCount model to the view. Number exposes it as an integer and Limits as the
 * allowed-range text. Writes go through the model's string Value, and reads come from the model's
 * Number.
 */
using MvvmHelper;
using SMU.Model;
using System;


namespace SMU.ViewModel
{
    public class MeasurementCountViewModel : ViewModelBase
    {
        #region Constructors
        public MeasurementCountViewModel(MeasurementCount measCount)
        {
            MeasCount = measCount;
            // Limits has no setter, so this explicit notification is the only announcement of its
            // value.
            RaisePropertyChanged("Limits");
        }
        #endregion


        #region String Paraser
        public override string this[string columnName]
        {
            get
            {
                switch(columnName)
                {
                    default:

                        break;
                }

                return "";
            }
        }
        #endregion

        #region Viewmodel properties
        private MeasurementCount measCount;
        public MeasurementCount MeasCount
        {
            get
            {
                return measCount;
            }
            set
            {
                measCount = value;
                RaisePropertyChanged(nameof(MeasCount));
                // Number is derived from MeasCount, so replacing the model must also refresh it.
                RaisePropertyChanged(nameof(Number));

            }
        }

        public int Number
        {
            get
            {
                return MeasCount.Number;
            }
            set
            {
                // The integer is stored as text, for example 25 becomes "25", and the getter then
                // returns whatever Number the model derives from that text.
                MeasCount.Value = value.ToString();
                RaisePropertyChanged(nameof(Number));
            }
        }

        public string Limits
        {
            get
            {
                return MeasCount.Limits;
            }
        }
        #endregion

        public override void OpenAllExpanders(bool open)
        {
            //Empty by design not needed for this viewmodel
        }
    }
}

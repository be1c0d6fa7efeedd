/*
 * Offers the view two measurement-control choices, off and constant level, and holds the selected
 * one. The constructor puts the passed object into the slot of its own exact type and creates new
 * defaults for the other slot, so the selection is the same instance as one list entry and keeps
 * its settings.
 */
using MvvmHelper;
using SMU.Model;
using System;
using System.Collections.ObjectModel;

namespace SMU.ViewModel
{
    public class MeasurementControlViewModel : ViewModelBase
    {
        #region Constructors
        public MeasurementControlViewModel(IMeasurementControl measurementControl)
        {
            // The passed object is matched by exact type. An object whose type is neither of the
            // two therefore gets two new entries and does not appear in the list itself.
            Items = new ObservableCollection<IMeasurementControl>()
            {
                measurementControl.GetType() == typeof(MeasurementControlOff) ? measurementControl : new MeasurementControlOff(),
                measurementControl.GetType() == typeof(MeasurementControlConstantLevel) ? measurementControl : new MeasurementControlConstantLevel(),
            };

            MeasurementControl = measurementControl;
        }
        #endregion


        #region String Paraser
        /// <summary>
        /// Always returns an empty string, so no property of this view model reports an error.
        /// </summary>
        public override string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    default:

                        break;
                }

                return "";
            }
        }
        #endregion

        #region Viewmodel properties
        private IMeasurementControl measurementControl;
        public IMeasurementControl MeasurementControl
        {
            get
            {
                return measurementControl;
            }
            set
            {
                measurementControl = value;
                RaisePropertyChanged(nameof(MeasurementControl));
            }
        }

        private ObservableCollection<IMeasurementControl> items;
        public ObservableCollection<IMeasurementControl> Items
        {
            get
            {
                return items;
            }
            set
            {
                items = value;
                RaisePropertyChanged(nameof(Items));
            }
        }
        #endregion

        public override void OpenAllExpanders(bool open)
        {
            //Empty by design not needed for this viewmodel
        }
    }
}

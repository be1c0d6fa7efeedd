/*
 * Binds the text value of one MeasurePeriod for editing. MeasureValue reads and writes the model's
 * Value, and changes to the model's Value or Settings are re-raised as MeasureValue. The indexer
 * returns a range message when the text fails the model's own check. Assigning Measure moves the
 * change subscription from any previous model to the new one, so the value must be non-null.
 */
using System;
using System.ComponentModel;
using MvvmHelper;
using SMU.Model;

namespace SMU.ViewModel
{
   public class MeasureViewModel : ViewModelBase, IDataErrorInfo, INotifyDataErrorInfo
   {
      public MeasureViewModel(MeasurePeriod measure)
      {
         Measure = measure;
      }

      /// <summary>
      /// A Settings change is re-raised as MeasureValue as well, so bound views re-read the field
      /// when the model's settings change.
      /// </summary>
      private void Measure_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         switch (e.PropertyName)
         {
            case nameof(MeasurePeriod.Value):
               RaisePropertyChanged(nameof(MeasureValue));
               break;
            case nameof(MeasurePeriod.Settings):
               RaisePropertyChanged(nameof(MeasureValue));
               break;
            default:
               break;
         }
      }

      /// <summary>
      /// The message includes the model's Limits. Any other property name returns an empty string.
      /// </summary>
      public override string this[string columnName]
      {
         get
         {
            switch (columnName)
            {
               case nameof(MeasureValue):
                    if (!Measure.IsValidValue(MeasureValue))
                    {
                        return String.Format("Measurement Timing, please enter a value in the range: {0}",
                            Measure.Limits);
                    }
                    break;
               default:
                  break;
            }

            return String.Empty;
         }
      }
      public string MeasureValue
      {
         get { return Measure.Value; }
         set
         {
            // Equal text is skipped. Different text is stored unchecked, and the indexer reports
            // it if it is invalid.
            if (MeasureValue != value)
            {
               Measure.Value = value;
               RaisePropertyChanged(nameof(MeasureValue));
            }
         }
      }

      MeasurePeriod measure;
      public MeasurePeriod Measure
      {
         get
         {
            return measure;
         }
         set
         {
            if (measure != null)
               measure.PropertyChanged -= Measure_PropertyChanged;
            measure = value;
            measure.PropertyChanged += Measure_PropertyChanged;

            RaisePropertyChanged(nameof(Measure));
         }
      }
      /// <summary>
      /// Has no effect for this view model.
      /// </summary>
      public override void OpenAllExpanders(bool open)
      {
      }
   }
}

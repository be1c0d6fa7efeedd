/*
 * Wraps a MeasureVoltage model for editing, following the same pattern as the resistance view
 * model but with no Source child. Range changes therefore only update the auto-minimum visibility
 * flags and revalidate the model. The editable fields are the measurement count, the measurement
 * timing and the three protection values, all read and written through to the model. Model
 * notifications are mapped back to these property names. GetIsValid runs every check under a
 * "Measure Voltage>" prefix.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using MvvmHelper;
using SMU.Model;
using System.Windows;

namespace SMU.ViewModel
{
   public class MeasureVoltageViewModel : ManualSetupModeViewModel, IDataErrorInfo, INotifyDataErrorInfo
   {
      /// <summary>
      /// Mode is assigned first because Math and Sorting are built from it. Sorting is given the
      /// model's PrimaryMeasurement.
      /// </summary>
      public MeasureVoltageViewModel(MeasureVoltage mode)
      {
         Mode = mode;
         Math = new MathViewModel(Mode.Math, Mode);
         Sorting = new SortingViewModel(Mode.Sorting, Mode.PrimaryMeasurement, Mode);
         // Exact-type comparison: only a CurrentRangeAuto instance itself makes the flag true.
         AutoMinCurrentRangeVisible = Mode.CurrentRange.GetType() == typeof(CurrentRangeAuto);
         AutoMinVoltageRangeVisible = Mode.VoltageRange.GetType() == typeof(VoltageRangeAuto);

         RaisePropertyChanged(nameof(VoltageRange));
         RaisePropertyChanged(nameof(CurrentRange));
         RaisePropertyChanged(nameof(AutoMinVoltageRangeVisible));
         RaisePropertyChanged(nameof(AutoMinCurrentRangeVisible));
         RaisePropertyChanged(nameof(AutoMinVoltageRange));
         RaisePropertyChanged(nameof(AutoMinCurrentRange));
      }

      /// <summary>
      /// RaiseChangeEvent runs for every model change, even for names the switch ignores.
      /// </summary>
      private void Mode_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         RaiseChangeEvent();
         switch (e.PropertyName)
         {
            case nameof(MeasureVoltage.AllowedCurrentRanges):
               RaisePropertyChanged(nameof(CurrentRanges));
               break;
            case nameof(MeasureVoltage.AllowedVoltageRanges):
               RaisePropertyChanged(nameof(VoltageRanges));
               break;
            case nameof(MeasureVoltage.AllowedAutoCurrentRanges):
               RaisePropertyChanged(nameof(AutoCurrentRanges));
               break;
            case nameof(MeasureVoltage.AllowedAutoVoltageRanges):
               RaisePropertyChanged(nameof(AutoVoltageRanges));
               break;
            // Only the visibility flag and the notifications are updated here, because there is no
            // Source to inform.
            case nameof(MeasureVoltage.CurrentRange):
               AutoMinCurrentRangeVisible = CurrentRange.GetType() == typeof(CurrentRangeAuto);
               RaisePropertyChanged(nameof(CurrentRange));
               RaisePropertyChanged(nameof(AutoMinCurrentRangeVisible));
               break;
            case nameof(MeasureVoltage.VoltageRange):
               AutoMinVoltageRangeVisible = VoltageRange.GetType() == typeof(VoltageRangeAuto);
               RaisePropertyChanged(nameof(VoltageRange));
               RaisePropertyChanged(nameof(AutoMinVoltageRangeVisible));
               break;
            case nameof(MeasureVoltage.AutoMinCurrentRange):
               RaisePropertyChanged(nameof(AutoMinCurrentRange));
               break;
            case nameof(MeasureVoltage.AutoMinVoltageRange):
               RaisePropertyChanged(nameof(AutoMinVoltageRange));
               break;
            // A Settings change refreshes only the three protection fields. ModeMeasCountValue and
            // ModeMeasureValue are not raised by any model notification handled here.
            case nameof(MeasureVoltage.Settings):
               RaisePropertyChanged(nameof(OCPValue));
               RaisePropertyChanged(nameof(OVPValue));
               RaisePropertyChanged(nameof(OPPValue));
               break;
            case nameof(MeasureVoltage.ProtectionOCPValue):
               RaisePropertyChanged(nameof(OCPValue));
               break;
            case nameof(MeasureVoltage.ProtectionOVPValue):
               RaisePropertyChanged(nameof(OVPValue));
               break;
            case nameof(MeasureVoltage.ProtectionOPPValue):
               RaisePropertyChanged(nameof(OPPValue));
               break;
            default:
               break;
         }
      }

      /// <summary>
      /// Count and timing messages are built from the model's Limits, while protection messages
      /// come from each model object's ErrorMessage. Unlisted names return an empty string.
      /// </summary>
      public override string this[string columnName]
      {
         get
         {
            switch (columnName)
            {
               case nameof(ModeMeasCountValue):
                   if (!Mode.MeasCount.IsValidValue(ModeMeasCountValue))
                   {
                       return String.Format("Measurement Count, please enter a value in the range: {0}",
                           Mode.MeasCount.Limits);
                   }
                   break;
               case nameof(ModeMeasureValue):
                   if (!Mode.Measure.IsValidValue(ModeMeasureValue))
                   {
                       return String.Format("Measurement Timing, please enter a value in the range: {0}",
                           Mode.Measure.Limits);
                   }
                   break;
               case nameof(OCPValue):
                    if (!Mode.Protection.OCP.IsValidValue(Mode.Protection.OCP.Value))
                    {
                        return Mode.Protection.OCP.ErrorMessage;
                    }
                    break;
               case nameof(OVPValue):
                    if (!Mode.Protection.OVP.IsValidValue(Mode.Protection.OVP.Value))
                    {
                        return Mode.Protection.OVP.ErrorMessage;
                    }
                    break;
               case nameof(OPPValue):
                    if (!Mode.Protection.OPP.IsValidValue(Mode.Protection.OPP.Value))
                    {
                        return Mode.Protection.OPP.ErrorMessage;
                    }
                    break;
               default:
                    break;
            }

            return string.Empty;
         }
      }

      /// <summary>
      /// Equal text is skipped, and new text is stored without a check. The same pattern applies to
      /// ModeMeasureValue and the protection setters below.
      /// </summary>
      public string ModeMeasCountValue
      {
         get { return Mode.MeasCount.Value; }
         set
         {
            if (ModeMeasCountValue != value)
            {
               Mode.MeasCount.Value = value;
               RaisePropertyChanged(nameof(ModeMeasCountValue));
            }
         }
      }

      public string ModeMeasureValue
      {
         get { return Mode.Measure.Value; }
         set
         {
            if (ModeMeasureValue != value)
            {
               Mode.Measure.Value = value;
               RaisePropertyChanged(nameof(ModeMeasureValue));
            }
         }
      }

      public string OCPValue
      {
         get { return Mode.Protection.OCP.Value; }
         set
         {
            if (OCPValue != value)
            {
               Mode.Protection.OCP.Value = value;
               RaisePropertyChanged(nameof(OCPValue));
            }
         }
      }

      public string OVPValue
      {
         get { return Mode.Protection.OVP.Value; }
         set
         {
            if (OVPValue != value)
            {
               Mode.Protection.OVP.Value = value;
               RaisePropertyChanged(nameof(OVPValue));
            }
         }
      }

      public string OPPValue
      {
         get { return Mode.Protection.OPP.Value; }
         set
         {
            if (OPPValue != value)
            {
               Mode.Protection.OPP.Value = value;
               RaisePropertyChanged(nameof(OPPValue));
            }
         }
      }

      /// <summary>
      /// The assigned value is ignored; the setter only raises the notification.
      /// </summary>
      public ObservableCollection<MeasurementType> MeasurementTypes
      {
         get { return Mode.AllowedMeasurementTypes; }
         set { RaisePropertyChanged(nameof(MeasurementTypes)); }
      }

      public override IManualSetupMode ModeInterface
      {
         get
         {
            return mode;
         }
      }

      MeasureVoltage mode = null;
      /// <summary>
      /// Detaching from the old model before attaching to the new one keeps a single model feeding
      /// Mode_PropertyChanged. The value must be non-null.
      /// </summary>
      public MeasureVoltage Mode
      {
         get
         {
            return mode;
         }
         set
         {
            if (mode != null)
               mode.PropertyChanged -= Mode_PropertyChanged;
            mode = value;
            mode.PropertyChanged += Mode_PropertyChanged;

            RaiseChangeEvent();
            RaisePropertyChanged(nameof(Mode));
         }
      }

      public string Name
      {
         get
         {
            return MeasureVoltage.Name;
         }
      }

      public string Info
      {
         get
         {
            return MeasureVoltage.Info;
         }
      }

      public override bool HasChanges
      {
         get
         {
            return (Mode.Changed());
         }
      }

      /// <summary>
      /// The static mode name, independent of any setting.
      /// </summary>
      public override string Value
      {
         get
         {
            return string.Format("{0}", MeasureVoltage.Name);
         }
      }
      public ObservableCollection<CurrentRange> CurrentRanges
      {
         get
         {
            return Mode.AllowedCurrentRanges;
         }
      }
      public ObservableCollection<CurrentRange> AutoCurrentRanges
      {
         get
         {
            return Mode.AllowedAutoCurrentRanges;
         }
      }

      /// <summary>
      /// Stores the range, recomputes the visibility flag, raises notifications and asks the model
      /// to revalidate. Unlike the resistance version, it copies no AutoMinLimit from
      /// AutoMinCurrentRange. The value must be non-null because GetType is called on it.
      /// </summary>
      public CurrentRange CurrentRange
      {
         get
         {
            return Mode.CurrentRange;
         }
         set
         {
            Mode.CurrentRange = value;
            AutoMinCurrentRangeVisible = value.GetType() == typeof(CurrentRangeAuto);
            RaisePropertyChanged(nameof(CurrentRange));
            RaisePropertyChanged(nameof(AutoMinCurrentRangeVisible));
            Mode.RaiseValidationRequired();
         }
      }

      /// <summary>
      /// Records the choice in the model only, with no effect on the range that is currently
      /// selected.
      /// </summary>
      public CurrentRange AutoMinCurrentRange
      {
         get
         {
            return Mode.AutoMinCurrentRange;
         }
         set
         {
            Mode.AutoMinCurrentRange = value;
            RaisePropertyChanged(nameof(AutoMinCurrentRange));
         }
      }

      /// <summary>
      /// Has a private setter and no notification of its own; the writers raise it explicitly.
      /// </summary>
      public bool AutoMinCurrentRangeVisible { get; private set; }

      public ObservableCollection<VoltageRange> VoltageRanges
      {
         get
         {
            return Mode.AllowedVoltageRanges;
         }
      }
      public ObservableCollection<VoltageRange> AutoVoltageRanges
      {
         get
         {
            return Mode.AllowedAutoVoltageRanges;
         }
      }

      /// <summary>
      /// Same steps as CurrentRange, applied to the voltage range and its visibility flag.
      /// </summary>
      public VoltageRange VoltageRange
      {
         get
         {
            return Mode.VoltageRange;
         }
         set
         {
            Mode.VoltageRange = value;
            AutoMinVoltageRangeVisible = value.GetType() == typeof(VoltageRangeAuto);
            RaisePropertyChanged(nameof(VoltageRange));
            RaisePropertyChanged(nameof(AutoMinVoltageRangeVisible));
            Mode.RaiseValidationRequired();
         }
      }

      public VoltageRange AutoMinVoltageRange
      {
         get
         {
            return Mode.AutoMinVoltageRange;
         }
         set
         {
            Mode.AutoMinVoltageRange = value;
            RaisePropertyChanged(nameof(AutoMinVoltageRange));
         }
      }

      public bool AutoMinVoltageRangeVisible { get; private set; }

      /// <summary>
      /// Always reports the mode as not a sequence. The file bytes come from ModeFileBuilder.
      /// </summary>
      public override byte[] GetBinary(ref ListGroup lists, ref bool sequence)
      {
         sequence = false;
         return ModeFileBuilder.BuildFile(Mode, ref lists);
      }

      /// <summary>
      /// Because &amp;= does not short-circuit, every check runs and collects its messages even
      /// after an earlier failure. There is no Source step, unlike the resistance version.
      /// </summary>
      public override bool GetIsValid(ref List<string> ErrorMessages, string path, int number = 0)
      {
         var valid = true;
         path = path + "Measure Voltage>";

         valid &= CheckRules(ref ErrorMessages, path);
         valid &= Math.GetIsValid(ref ErrorMessages, path);
         valid &= Sorting.GetIsValid(ref ErrorMessages, path);
         valid &= ValidItem(nameof(OCPValue), ref ErrorMessages, path);
         valid &= ValidItem(nameof(OVPValue), ref ErrorMessages, path);
         valid &= ValidItem(nameof(OPPValue), ref ErrorMessages, path);
         valid &= ValidItem(nameof(ModeMeasureValue), ref ErrorMessages, path);
         valid &= ValidItem(nameof(ModeMeasCountValue), ref ErrorMessages, path);

         return valid;
      }
   }
}

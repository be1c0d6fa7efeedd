/*
 * Wraps a MeasureResistance model for editing. Range choices and the limit, protection, slew-rate
 * and delay fields read and write straight through to the model. The model's PropertyChanged
 * notifications are translated back into this view model's own property names. The constructor
 * assigns Mode first, which subscribes to the model. It then builds the Source, Math and Sorting
 * child view models from that model. Current and voltage range changes are pushed to Source from
 * both directions: from the view through the range setters, and from the model through the change
 * handler. GetIsValid combines the rule checks, the three children and the per-field checks under
 * a "Measure Resistance>" path prefix.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using MvvmHelper;
using SMU.Model;

namespace SMU.ViewModel
{
   /// <summary>
   /// The two AutoMin*Visible flags are cached fields rather than computed properties, so every
   /// path that changes a range must recompute them and raise their notifications.
   /// </summary>
   public class MeasureResistanceViewModel : ManualSetupModeViewModel, IDataErrorInfo, INotifyDataErrorInfo
   {
      /// <summary>
      /// Order matters here. Source, Math and Sorting all read Mode, and the Source setter also
      /// writes Mode.Shape and reads Mode.Limit, so Mode must be assigned first. The notifications
      /// at the end make bound controls pick up the initial ranges and visibility.
      /// </summary>
      public MeasureResistanceViewModel(MeasureResistance mode)
      {
         Mode = mode;
         Source = new SourceViewModel(Mode);
         Math = new MathViewModel(Mode.Math, Mode);
         Sorting = new SortingViewModel(Mode.Sorting, Mode.SecondaryMeasurement, Mode);
         // GetType compares exact types, so the flag is true only for a CurrentRangeAuto instance
         // itself and false for any subclass of it.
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
      /// RaiseChangeEvent runs for every model property before the switch, including names the
      /// switch ignores. Several model names differ from the names raised here; for example,
      /// ProtectionOCPValue is raised as OCPValue.
      /// </summary>
      private void Mode_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         RaiseChangeEvent();
         switch (e.PropertyName)
         {
            case nameof(MeasureResistance.AllowedCurrentRanges):
               RaisePropertyChanged(nameof(CurrentRanges));
               break;
            case nameof(MeasureResistance.AllowedVoltageRanges):
               RaisePropertyChanged(nameof(VoltageRanges));
               break;
            case nameof(MeasureResistance.AllowedAutoCurrentRanges):
               RaisePropertyChanged(nameof(AutoCurrentRanges));
               break;
            case nameof(MeasureResistance.AllowedAutoVoltageRanges):
               RaisePropertyChanged(nameof(AutoVoltageRanges));
               break;
            // A range change made inside the model gets the same handling as the CurrentRange
            // setter: the visibility flag is recomputed and the range is passed to Source with
            // true as the second argument.
            case nameof(MeasureResistance.CurrentRange):
               AutoMinCurrentRangeVisible = CurrentRange.GetType() == typeof(CurrentRangeAuto);
               Source.SetCurrentRange(CurrentRange, true);
               RaisePropertyChanged(nameof(CurrentRange));
               RaisePropertyChanged(nameof(AutoMinCurrentRangeVisible));
               break;
            case nameof(MeasureResistance.VoltageRange):
               AutoMinVoltageRangeVisible = VoltageRange.GetType() == typeof(VoltageRangeAuto);
               Source.SetVoltageRange(VoltageRange, true);
               RaisePropertyChanged(nameof(VoltageRange));
               RaisePropertyChanged(nameof(AutoMinVoltageRangeVisible));
               break;
            case nameof(MeasureResistance.AutoMinCurrentRange):
               RaisePropertyChanged(nameof(AutoMinCurrentRange));
               break;
            case nameof(MeasureResistance.AutoMinVoltageRange):
               RaisePropertyChanged(nameof(AutoMinVoltageRange));
               break;
            // A Settings change refreshes the limit, protection and slew-rate fields together.
            // DelayValue is not in this group and is refreshed only by its own notification.
            case nameof(MeasureResistance.Settings):
               RaisePropertyChanged(nameof(LimitValue));
               RaisePropertyChanged(nameof(OCPValue));
               RaisePropertyChanged(nameof(OVPValue));
               RaisePropertyChanged(nameof(OPPValue));
               RaisePropertyChanged(nameof(SlewRateValue));
               break;
            // The handler is attached when Mode is set in the constructor, before Source exists,
            // so the null-conditional skips the power-limit push during that window.
            case nameof(MeasureResistance.LimitValue):
               Source?.SetPowerLimit(Mode.Limit.Value);
               RaisePropertyChanged(nameof(LimitValue));
               break;
            case nameof(MeasureResistance.ProtectionOCPValue):
               RaisePropertyChanged(nameof(OCPValue));
               break;
            case nameof(MeasureResistance.ProtectionOVPValue):
               RaisePropertyChanged(nameof(OVPValue));
               break;
            case nameof(MeasureResistance.ProtectionOPPValue):
               RaisePropertyChanged(nameof(OPPValue));
               break;
            case nameof(MeasureResistance.SlewRateValue):
               RaisePropertyChanged(nameof(SlewRateValue));
               break;
            case nameof(MeasureResistance.DelayValue):
               RaisePropertyChanged(nameof(DelayValue));
               break; 
            default:
               break;
         }
      }

      /// <summary>
      /// Returns an error text for a field whose model value fails IsValidValue, and an empty
      /// string otherwise, including for names not listed. The limit message is built here from the
      /// model's Limits; the other fields use the model object's own ErrorMessage.
      /// </summary>
      public override string this[string columnName]
      {
         get
         {
            switch (columnName)
            {
               case nameof(LimitValue):
                    if (!Mode.Limit.IsValidValue(Mode.Limit.Value))
                    {
                        return String.Format("Voltage Limit, please enter a value in the range: {0}",
                            Mode.Limit.Limits);
                    }
                    break;
               case nameof(SlewRateValue):
                    if (!Mode.SlewRate.IsValidValue(Mode.SlewRate.Value))
                    {
                        return Mode.SlewRate.ErrorMessage;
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
               case nameof(DelayValue):
                    if (!Mode.Delay.IsValidValue(Mode.Delay.Value))
                    {
                        return Mode.Delay.ErrorMessage;
                    }
                    break;
               default:
                    break;
            }

            return string.Empty;
         }
      }
      /// <summary>
      /// The setters store any text without checking it, so invalid input stays in the model and is
      /// reported through the indexer. Equal text is skipped, so it causes neither a model write
      /// nor a notification.
      /// </summary>
      public string DelayValue
      {
         get { return Mode.Delay.Value; }
         set
         {
            if (DelayValue != value)
            {
               Mode.Delay.Value = value;
               RaisePropertyChanged(nameof(DelayValue));
            }
         }
      }

      public string SlewRateValue
      {
         get { return Mode.SlewRate.Value; }
         set
         {
            if (SlewRateValue != value)
            {
               Mode.SlewRate.Value = value;
               RaisePropertyChanged(nameof(SlewRateValue));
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

      public string LimitValue
      {
         get { return Mode.Limit.Value; }
         set
         {
            if (LimitValue != value)
            {
               Mode.Limit.Value = value;
               RaisePropertyChanged(nameof(LimitValue));
            }
         }
      }

      /// <summary>
      /// The setter discards the assigned value and only raises the notification; the list always
      /// comes from the model.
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

      MeasureResistance mode = null;
      /// <summary>
      /// Detaching from the previous model before attaching to the new one means only one model
      /// drives Mode_PropertyChanged at a time. The value must be non-null, because the += line
      /// dereferences it.
      /// </summary>
      public MeasureResistance Mode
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
            return MeasureResistance.Name;
         }
      }

      public string Info
      {
         get
         {
            return MeasureResistance.Info;
         }
      }

      public override bool HasChanges
      {
         get
         {
            return Mode.Changed();
         }
      }

      /// <summary>
      /// The display text is the static mode name and does not depend on any setting.
      /// </summary>
      public override string Value
      {
         get
         {
            return String.Format("{0}", MeasureResistance.Name);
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
      /// When an auto range is chosen and a minimum auto range is selected, that range's Min is
      /// copied into the auto range's AutoMinLimit before the model stores it. The setter then
      /// recomputes visibility, informs Source, raises notifications and asks the model to
      /// revalidate. If the model also raises CurrentRange when it is assigned,
      /// Mode_PropertyChanged repeats the visibility and Source steps.
      /// </summary>
      public CurrentRange CurrentRange
      {
         get
         {
            return Mode.CurrentRange;
         }
         set
         {
            // The value must be non-null, because GetType is called on it either here or after the
            // model is updated.
            if (AutoMinCurrentRange != null && value.GetType() == typeof(CurrentRangeAuto))
            {
               value.AutoMinLimit = AutoMinCurrentRange.Min;
            }
            Mode.CurrentRange = value;
            AutoMinCurrentRangeVisible = value.GetType() == typeof(CurrentRangeAuto);
            Source.SetCurrentRange(value, true);
            RaisePropertyChanged(nameof(CurrentRange));
            RaisePropertyChanged(nameof(AutoMinCurrentRangeVisible));
            Mode.RaiseValidationRequired();
         }
      }

      /// <summary>
      /// This setter only records the choice in the model. It does not update the AutoMinLimit of
      /// an auto range that is already selected; that copy happens only the next time CurrentRange
      /// is set.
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
      /// Has a private setter and raises no notification of its own, so each writer raises it
      /// explicitly afterwards.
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
      /// Mirrors the CurrentRange setter. When a minimum is selected, an auto voltage range takes
      /// its AutoMinLimit from AutoMinVoltageRange.Min before it is stored.
      /// </summary>
      public VoltageRange VoltageRange
      {
         get
         {
            return Mode.VoltageRange;
         }
         set
         {
            if (AutoMinVoltageRange != null && value.GetType() == typeof(VoltageRangeAuto))
            {
               value.AutoMinLimit = AutoMinVoltageRange.Min;
            }
            Mode.VoltageRange = value;
            AutoMinVoltageRangeVisible = value.GetType() == typeof(VoltageRangeAuto);
            Source.SetVoltageRange(value, true);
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

      SourceViewModel source = null;
      /// <summary>
      /// A replaced Source first loses this view model's validation handler and has its rules
      /// cleared. The new Source's Shape is copied into the model and the current power limit is
      /// pushed to it before the handler is attached. Because this setter reads Mode, Mode must
      /// already be set.
      /// </summary>
      public SourceViewModel Source
      {
         get { return source; }
         set
         {
            if (source != null)
            {
               source.IsValidChanged -= ViewModel_ValidationDone;
               source.ClearRules();
            }
            source = value;
            Mode.Shape = value.Shape;
            source.SetPowerLimit(Mode.Limit.Value);
            source.IsValidChanged += ViewModel_ValidationDone;
            RaisePropertyChanged(nameof(Source));
         }
      }

      /// <summary>
      /// Always reports the mode as not a sequence. The bytes come from ModeFileBuilder, which
      /// receives lists by reference.
      /// </summary>
      public override byte[] GetBinary(ref ListGroup lists, ref bool sequence)
      {
         sequence = false;
         return ModeFileBuilder.BuildFile(Mode, ref lists);
      }

      /// <summary>
      /// Uses &amp;=, which does not short-circuit, so every check runs and adds its messages even
      /// after an earlier one fails. For example, a bad OCP and a bad delay both add messages and
      /// the result is false. Child messages carry the extended path, such as "X&gt;Measure
      /// Resistance&gt;".
      /// </summary>
      public override bool GetIsValid(ref List<string> ErrorMessages, string path, int number = 0)
      {
         var valid = true;
         path = path + "Measure Resistance>";

         valid &= CheckRules(ref ErrorMessages, path);
         valid &= Source.GetIsValid(ref ErrorMessages, path);
         valid &= Math.GetIsValid(ref ErrorMessages, path);
         valid &= Sorting.GetIsValid(ref ErrorMessages, path);
         valid &= ValidItem(nameof(LimitValue), ref ErrorMessages, path);
         valid &= ValidItem(nameof(SlewRateValue), ref ErrorMessages, path);
         valid &= ValidItem(nameof(OCPValue), ref ErrorMessages, path);
         valid &= ValidItem(nameof(OVPValue), ref ErrorMessages, path);
         valid &= ValidItem(nameof(OPPValue), ref ErrorMessages, path);
         valid &= ValidItem(nameof(DelayValue), ref ErrorMessages, path);

         return valid;
      }
      /// <summary>
      /// The base receives the open argument, but Source is always passed true.
      /// </summary>
      public override void OpenAllExpanders(bool open)
      {
         base.OpenAllExpanders(open);
         Source.OpenAllExpanders(true);
      }
   }
}

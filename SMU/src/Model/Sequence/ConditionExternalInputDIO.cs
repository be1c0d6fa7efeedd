/*
 * Models a sequence condition that waits on chosen DIO input pins. Its Min and Max are 0, and
 * SetInstrument and the range setters do nothing. It holds its own copies of the config's input
 * pins. SetDIOConfig rebuilds them each time a config is passed in, keeping the chosen State of
 * every pin whose number is still an input. Edits to any held pin reach OnPinChanged, which
 * reports them as a change of this condition. Value lists the numbers of pins not set to Ignore.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Instrument;

namespace SMU.Model.Sequence
{
  public class ConditionExternalInputDIO : ConditionBase, ICondition
  {
      private DIOConfig dioConfig;
      private System.Collections.ObjectModel.ObservableCollection<SMU.Model.Sequence.Pin> pins;

      public ConditionExternalInputDIO(DIOConfig dioConfig)
      {
          // Pins must exist before SetDIOConfig runs, because that method walks the held pins to
          // unhook and reuse them.
          Pins = new ObservableCollection<SMU.Model.Sequence.Pin>();
          SetDIOConfig(dioConfig);
      }

      /// <summary>
      /// Forwards any edit to a held pin as a change of this condition, raised as HasChanged too so
      /// the step sees it.
      /// </summary>
      void OnPinChanged(object sender, EventArgs e)
      {
          RaiseChangeEvent();
          RaisePropertyChanged("HasChanged");
      }

      public override double Min
      {
          get { return 0; }
      }

      public override double Max
      {
          get { return 0; }
      }

      public override string Name
      {
          get { return "DIO"; }
      }

      public override string Info
      {
          get { return "DIO input pin(s)"; }
      }

      public override string Value
      {
          get 
          {
              // Example: held pins 2 on High and 4 on Ignore give "P 2". An empty list, or one
              // with every pin on Ignore, gives "DIO None".
              if (Pins.Count == 0)
                  return "DIO None";
              var v = "P";
              foreach (var pin in Pins)
              {
                  if (pin.State != PinState.Ignore)
                  {
                      v += string.Format(" {0}", pin.Number);
                  }
              }
              if (v == "P")
                  return "DIO None";
              return v;
          }
          // Assignments are discarded; the shown text comes only from the pin states.
          set
          {
          }
      }

      public System.Collections.ObjectModel.ObservableCollection<Pin> Pins
      {
          get { return pins; }
          set
          {
              pins = value;
              // Replacing the collection counts as a change of the condition, so each SetDIOConfig
              // call marks it changed.
              RaiseChangeEvent();
              RaisePropertyChanged("Pins");
          }
      }

      public override string SetInstrument(GenericInstrument settings)
      {
          return "";
      }

      public override void ResetHasChanged()
      {
          HasChanged = false;
          // The flag is cleared on every held pin as well as on the condition.
          foreach (var item in Pins)
          {
              item.ResetHasChanged();
          }
      }

      public override string ToString()
      {
          return "Ext DIO";
      }

      public override bool Changed()
      {
          return HasChanged | New;
      }

      public override void SetCurrentRange(CurrentRange range)
      {
      }

      public override void SetVoltageRange(VoltageRange range)
      {
      }

      public override void SetDIOConfig(DIOConfig dioConfig)
      {
          this.dioConfig = dioConfig;
          var npins = new System.Collections.ObjectModel.ObservableCollection<SMU.Model.Sequence.Pin>();
          // A new EventHandler for the same method and instance compares equal, so this removes
          // each earlier subscription. Kept pins are hooked again below, and dropped pins stay
          // unhooked.
          foreach (var item in Pins)
          {
              item.PinChanged -= new EventHandler(OnPinChanged);
          }
          foreach (var item in dioConfig.InputPins)
          {
              var exists = false;
              // A held pin with the same number is reused and keeps its chosen State. Otherwise a
              // copy of the config pin is made, so edits here never touch the config's own pins.
              // Example: held 2 and 4 with config inputs 4 and 5 give 4 (kept) and 5 (new copy),
              // and 2 is dropped.
              foreach (var thispin in Pins)
              {
                  if (item.Number == thispin.Number)
                  {
                      npins.Add(thispin);
                      thispin.PinChanged += new EventHandler(OnPinChanged);
                      exists = true;
                  }
              }
              if (!exists)
              {
                  var npin = item.Duplicate();
                  npin.PinChanged += new EventHandler(OnPinChanged);
                  npins.Add(npin);
              }
          }
          Pins = npins;
      }

      public override bool IsValidValue(object value)
      {
          // The argument is not used. The result is false once any held pin number is missing from
          // the config's current input pins, and true for an empty list. Example: held pin 3 with
          // inputs 2 and 4 gives false.
          var pinnums = new List<int>();
          foreach (var item in dioConfig.InputPins)
          {
              pinnums.Add(item.Number);
          }
          foreach (var item in Pins)
          {
              if (!pinnums.Exists(p => p == item.Number))
              {
                  return false;
              }
          }
          return true;
      }

      /// <summary>
      /// Builds from the config and then copies states by pin number. Held pins that are no longer
      /// inputs in the config are not carried over.
      /// </summary>
      public override ICondition Duplicate()
      {
          var c = new ConditionExternalInputDIO(dioConfig);
          foreach (var cpin in c.Pins)
          {
              foreach (var pin in Pins)
              {
                  if (pin.Number == cpin.Number)
                  {
                      cpin.State = pin.State;
                  }
              }
          }
          return c;
      }


   
  }
}

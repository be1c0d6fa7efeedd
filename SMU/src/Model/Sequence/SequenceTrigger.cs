/*
 * Defines the triggers that can start a sequence: no trigger, a command, or chosen DIO input pins.
 * SequenceTriggerBase supplies the shared parts: Min and Max of 0, an empty SetInstrument result,
 * Changed from HasChanged or New, and the TriggerChanged event. SequenceTriggerDIO holds its own
 * copies of the config's input pins, rebuilt by SetDIOConfig, and forwards pin edits as its own
 * change. The other two triggers have no settings, always pass IsValidValue and duplicate as fresh
 * instances.
 */
using System;
using System.Collections.Generic;
using Instrument;

namespace SMU.Model.Sequence
{
    public abstract class SequenceTriggerBase : ModelBase, ISequenceTrigger
    {
        public abstract string Name { get; }
        public abstract string Info { get; }
        public abstract string Value { get; }
        public abstract void ResetHasChanged();
        public abstract ISequenceTrigger Duplicate();

        #region ModelBase Members
        #region Events
        
        public event EventHandler TriggerChanged;
        /// <summary>
        /// Does not call the base RaiseChangeEvent, so only TriggerChanged is raised. A change the
        /// step must see is raised as HasChanged as well.
        /// </summary>
        public override void RaiseChangeEvent()
        {
            TriggerChanged?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        #region Properties

        public override double Min
        {
            get { return 0; }
        }

        public override double Max
        {
            get { return 0; }
        }

        #endregion

        #region Methods

        public string SetInstrument(GenericInstrument settings)
        {
            // The settings are not used, and the result is always the empty string.
            return "";
        }

        public override bool Changed()
        {
            return HasChanged | New;
        }
        #endregion
        #endregion

        /// <summary>
        /// Does nothing by default; only SequenceTriggerDIO overrides it, so only that trigger
        /// follows config changes.
        /// </summary>
        public virtual void SetDIOConfig(DIOConfig dioConfig)
        {
        }

        public void OpenAllExpanders(bool open)
        {
        }
    }


    public class SequenceTriggerNone : SequenceTriggerBase
    {
        public override string Name
        {
            get { return "None"; }
        }

        public override string Info
        {
            get { return "No Trigger"; }
        }

        public override string Value
        {
            get { return "None"; }
        }

        public override void ResetHasChanged()
        {
            HasChanged = false;
        }

        public override string ToString()
        {
            return "No Trigger";
        }

        public override bool IsValidValue(object value)
        {
            return true;
        }

        public override ISequenceTrigger Duplicate()
        {
            return new SequenceTriggerNone();
        }
    }

    public class SequenceTriggerCommand : SequenceTriggerBase
    {
        public override string Name
        {
            get { return "Cmd"; }
        }

        public override string Info
        {
            get { return "Command Trigger"; }
        }

        public override string Value
        {
            get { return "Cmd"; }
        }

        public override void ResetHasChanged()
        {
            HasChanged = false;
        }

        public override string ToString()
        {
            return "Cmd";
        }

        public override bool IsValidValue(object value)
        {
            return true;
        }

        public override ISequenceTrigger Duplicate()
        {
            return new SequenceTriggerCommand();
        }
    }
    
    public class SequenceTriggerDIO : SequenceTriggerBase
    {
        private List<Pin> pins;
        private DIOConfig dioConfig;

        public SequenceTriggerDIO(DIOConfig dioConfig)
        {
            // The list must exist before SetDIOConfig, which walks the held pins to unhook and
            // reuse them.
            Pins = new List<Pin>();
            SetDIOConfig(dioConfig);
        }

        void OnPinChanged(object sender, EventArgs e)
        {
            RaiseChangeEvent();
            // TriggerChanged does not reach the step, so the change is raised as HasChanged too.
            RaisePropertyChanged("HasChanged");
        }

        public override string Name
        {
            get { return "DIO"; }
        }

        public override string Info
        {
            get { return "DIO Pin"; }
        }

        public override string Value
        {
            get
            {
                // Example: pin 3 on High and pin 5 on Low give "P 3 5". With no pins, or all pins
                // on Ignore, the text is just "DIO".
                if (Pins.Count == 0)
                    return "DIO";
                var v = "P";
                foreach (var pin in Pins)
                {
                    if (pin.State != PinState.Ignore)
                    {
                        v += String.Format(" {0}", pin.Number);
                    }
                }
                if (v == "P")
                    return "DIO";
                return v;
            }
        }

        public List<Pin> Pins
        {
            get { return pins; }
            set
            {
                pins = value;
                RaisePropertyChanged("Pins");
            }
        }

        public override void ResetHasChanged()
        {
            HasChanged = false;
            // Also clears the flags of the shared config and of all its pins.
            dioConfig.ResetHasChanged();
            foreach (var item in Pins)
            {
                item.ResetHasChanged();
            }
        }

        public override string ToString()
        {
            return "DIO Trigger";
        }

        public override void SetDIOConfig(DIOConfig dioConfig)
        {
            this.dioConfig = dioConfig;
            var npins = new List<Pin>();
            foreach (var item in Pins)
            {
                // A new EventHandler for the same method and instance compares equal, so each
                // earlier subscription is removed. Kept pins are hooked again below.
                item.PinChanged -= new EventHandler(OnPinChanged);
            }
            foreach (var item in dioConfig.InputPins)
            {
                var exists = false;
                // A held pin whose number is still an input is reused with its chosen state. A new
                // input is copied from the config pin, so trigger edits never change the config's
                // pins. Example: held 2 and 3 with inputs 3 and 4 give 3 (kept) and 4 (new), and 2
                // is dropped.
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
            // The argument is unused. The trigger is valid only while each held pin number is
            // still an input in the config, and an empty list is valid.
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
        /// The copy keeps the pin states chosen on this trigger, matched by pin number. Held pins
        /// that are no longer inputs in the config are not carried over.
        /// </summary>
        public override ISequenceTrigger Duplicate()
        {
            SequenceTriggerDIO trigger = new SequenceTriggerDIO(dioConfig);
            foreach (var tpin in trigger.Pins)
            {
                foreach (var pin in Pins)
                {
                    if (pin.Number == tpin.Number)
                    {
                        tpin.State = pin.State;
                    }
                }
            }
            return trigger;
        }
    }
}

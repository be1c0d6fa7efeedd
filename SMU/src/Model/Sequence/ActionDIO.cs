/*
 * Action that sets digital output pins. It holds its own pins, matched by number to the output
 * pins of a DIOConfig. SetDIOConfig rebuilds the list, reusing held pins whose numbers still exist
 * so their states survive. It also subscribes to each pin, so edits surface as ActionChanged and
 * as forwarded property notifications.
 */
using Instrument;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace SMU.Model.Sequence
{
    public class ActionDIO : ActionBase
    {
        /// <summary>
        /// Kept for IsValidValue and Duplicate, which both read its output pins.
        /// </summary>
        private DIOConfig dioConfig;
        private List<Pin> pins;

        public ActionDIO(DIOConfig dioConfig)
        {
            // Pins must be non-null before SetDIOConfig, which walks the current list to
            // unsubscribe and to find pins to reuse.
            Pins = new List<Pin>();
            SetDIOConfig(dioConfig);
        }

        private void OnPinChanged(object sender, EventArgs e)
        {
            RaiseChangeEvent();
        }

        public override string Name => "DIO";

        public override string Value
        {
            get
            {
                if (Pins.Count == 0)
                {
                    return "DIO None";
                }
                // Lists the numbers of pins that are not Ignore, for example "P 1 3"; if every
                // pin is Ignore the result is the same as an empty list.
                string msg = "P";
                foreach (Pin pin in Pins)
                {
                    if (pin.State != PinState.Ignore)
                    {
                        msg += $" {pin.Number}";
                    }
                }
                if (msg == "P")
                {
                    return "DIO None";
                }
                return msg;
            }
        }

        public override string Info => "Set DIO Pin(s)";

        public List<Pin> Pins
        {
            get => pins; set
            {
                pins = value;
                RaisePropertyChanged("Pins");
            }
        }

        public bool IgnoreInUse 
        { 
            get
            {
                bool result = false;
                foreach (Pin pin in Pins)
                {
                    // True if any output pin is set to Ignore; Value leaves such pins out of its
                    // summary.
                    result |= pin.Status == PinStatus.Output && pin.State == PinState.Ignore;
                }
                return result; 
            }
        }

        public override void ResetHasChanged()
        {
            HasChanged = false;
            foreach (Pin pin in Pins)
            {
                pin.ResetHasChanged();
            }
        }

        public override void SetDIOConfig(DIOConfig dioConfig)
        {
            this.dioConfig = dioConfig;
            List<Pin> pins = new List<Pin>();
            // Every old pin is unsubscribed first. Pins dropped from the config then stop raising
            // events here, and reused pins are not subscribed twice.
            foreach (Pin p in Pins)
            {
                p.PinChanged -= OnPinChanged;
                p.PropertyChanged -= CurrentPin_PropertyChanged;
            }
            foreach (Pin pin in dioConfig.OutputPins)
            {
                bool hasPin = false;
                // The loop does not stop at a match, so two held pins sharing a number are both
                // kept.
                foreach (Pin existedPin in Pins)
                {
                    if (pin.Number == existedPin.Number)
                    {
                        pins.Add(existedPin);
                        existedPin.PinChanged += OnPinChanged;
                        existedPin.PropertyChanged += CurrentPin_PropertyChanged;
                        hasPin = true;
                    }
                }
                if (!hasPin)
                {
                    // A number with no held pin gets the config pin's Duplicate, subscribed the
                    // same way.
                    Pin p = pin.Duplicate();
                    p.PinChanged += OnPinChanged;
                    p.PropertyChanged += CurrentPin_PropertyChanged;
                    pins.Add(p);
                }
            }
            // The new list follows the order of the config's OutputPins, and assigning it through
            // the property raises one Pins notification.
            Pins = pins;
        }
        private void CurrentPin_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ValidationRequired":
                    // Only ValidationRequired and HasChanged from a pin are passed on.
                    // ValidationRequired's flags follow initialise, while HasChanged always sends
                    // false and true.
                    RaisePropertyChanged(e.PropertyName,!initialise, !initialise);
                    break;
                case "HasChanged":
                    RaisePropertyChanged(e.PropertyName, false, true);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The argument is ignored and only the held pins are checked. Example: with config outputs
        /// 1 and 2, pins 1 and 3 give false, and an empty list gives true.
        /// </summary>
        public override bool IsValidValue(object value)
        {
            List<int> pinNumbers = new List<int>();
            foreach (Pin p in dioConfig.OutputPins)
            {
                pinNumbers.Add(p.Number);
            }
            foreach (Pin pin in Pins)
            {
                if (!pinNumbers.Exists(p => p == pin.Number))
                {
                    return false;
                }
            }
            return true;
        }

        public override IAction Duplicate()
        {
            // States are copied by index, which relies on the new action's pins matching this
            // one's count and order. That holds when both lists were built from the same config.
            ActionDIO action = new ActionDIO(dioConfig);
            for (int i = 0; i < Pins.Count; i++)
            {
                action.Pins[i].State = Pins[i].State;
            }
            return action;
        }
    }
}

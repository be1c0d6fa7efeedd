/*
 * Base for measurement modes that drive a source. It owns the active shape, the slew rate, the
 * delay and the measurement control, and subscribes to the change events of each child. When a
 * child reports ValidationRequired or HasChanged, the mode raises the same notification itself, so
 * a listener watching only the mode sees changes from any child. A change to the shape's power
 * limit is handed to the derived mode through LimitSetPowerLimit. SetInstrument applies new
 * instrument settings to the base first, then to each child, and joins the command strings they
 * return in that order.
 */
using Instrument;
using System;
using System.Collections.Generic;

namespace SMU.Model
{
    public abstract class ModeWithSource : ManualSetupMode
    {
        public ModeWithSource(MeasurementType type, GenericInstrument settings)
            : base(type, settings)
        {
        }

        /// <summary>
        /// Receives the power limit that the active shape reports, so the derived mode's limit can
        /// follow it.
        /// </summary>
        public abstract void LimitSetPowerLimit(string powerLimit);

        #region Event Handlers

        /// <summary>
        /// Relays child events under the mode's own names; other property names are ignored.
        /// </summary>
        private void Shape_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "PowerLimitValue":
                    LimitSetPowerLimit(this.Shape.PowerLimitValue);
                    break;
                case "ValidationRequired":
                    // Passes the negated initialise flag for both extra arguments.
                    RaisePropertyChanged("ValidationRequired", !initialise, !initialise);
                    break;
                case "HasChanged":
                    RaisePropertyChanged("HasChanged");
                    break;
            }
        }

        private void SlewRate_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // The child's value changed, so the wrapper property SlewRateValue is announced.
                case "Value":
                    RaisePropertyChanged(nameof(SlewRateValue));
                    break;
                case "ValidationRequired":
                    RaisePropertyChanged("ValidationRequired", !initialise, !initialise);
                    break;
                case "HasChanged":
                    RaisePropertyChanged("HasChanged");
                    break;
            }
        }

        private void Delay_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Value":
                    RaisePropertyChanged(nameof(DelayValue));
                    break;
                case "ValidationRequired":
                    RaisePropertyChanged("ValidationRequired", !initialise, !initialise);
                    break;
                case "HasChanged":
                    RaisePropertyChanged("HasChanged");
                    break;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Only an exact ListSourceShape counts, so a type derived from it would report 0.
        /// </summary>
        public override int TotalListPoints
        {
            get
            {
                if (this.Shape.GetType() == typeof(ListSourceShape))
                    return ((ListSourceShape)this.Shape).Points.Count;
                return 0;
            }
        }

        ISourceShape shape;
        public ISourceShape Shape
        {
            get => shape;
            // Steps, in order: detach the old shape; store the new one inside BeginInit/EndInit;
            // if its exact type appears in AllowedShapes, subscribe to it and push the power limit
            // and both ranges; then notify. AllowedShapes must be set before a non-null shape is
            // assigned, because the loop iterates it.
            set
            {
                if (shape != null) shape.PropertyChanged -= Shape_PropertyChanged;
                BeginInit();
                shape = value;
                if (value != null)
                {
                    foreach (ISourceShape allowedShape in AllowedShapes)
                    {
                        if (allowedShape.GetType() == value.GetType())
                        {
                            // A shape whose type is not in AllowedShapes is still stored, but it
                            // is neither subscribed nor given limits or ranges.
                            shape.PropertyChanged += Shape_PropertyChanged;
                            shape.SetPowerLimit(LimitPowerLimit);
                            shape.SetCurrentRange(this.CurrentRange, false);
                            shape.SetVoltageRange(this.VoltageRange, false);
                            LimitSetPowerLimit(this.Shape.PowerLimitValue);
                        }
                    }
                }
                EndInit();
                RaisePropertyChanged(nameof(Shape), true, true, true);
                RaiseChangeEvent();
            }
        }

        SlewRate slewRate;
        public SlewRate SlewRate
        {
            get => slewRate;
            // The incoming value is subscribed without a null check, so it must not be null.
            protected set
            {
                if (slewRate != null) slewRate.PropertyChanged -= SlewRate_PropertyChanged;
                slewRate = value;
                slewRate.PropertyChanged += SlewRate_PropertyChanged;
                RaisePropertyChanged(nameof(SlewRate));
                RaiseChangeEvent();
            }
        }

        bool highReactance;
        public bool HighReactance
        {
            get => highReactance;
            set
            {
                highReactance = value;
                RaisePropertyChanged(nameof(HighReactance));
                RaiseChangeEvent();
            }
        }

        IMeasurementControl measurementControl;
        public IMeasurementControl MeasurementControl
        {
            get => measurementControl;
            set
            {
                // Stores the matching instance from AllowedMeasurementControl, not the object
                // passed in, or null if no type matches; AllowedMeasurementControl must already be
                // filled.
                measurementControl = FindMeasurementControl(value);
                RaisePropertyChanged(nameof(MeasurementControl));
                RaiseChangeEvent();
            }
        }

        Delay delay;
        public Delay Delay
        {
            get => delay;
            protected set
            {
                if (delay != null) delay.PropertyChanged -= Delay_PropertyChanged;
                delay = value;
                delay.PropertyChanged += Delay_PropertyChanged;
                RaisePropertyChanged(nameof(Delay));
                RaiseChangeEvent();
            }
        }

        MeasurementType secondaryMeasurement;
        public MeasurementType SecondaryMeasurement
        {
            get => secondaryMeasurement;
            set
            {
                secondaryMeasurement = value;
                // Every sorting is retyped to the new secondary measurement; before any sortings
                // exist, the value is only stored.
                if (AllSorting != null)
                {
                    foreach (ISorting sorting in AllSorting)
                        sorting.SetMeasurementType(value, false);
                }
                RaisePropertyChanged(nameof(SecondaryMeasurement), !initialise, !initialise, true);
                RaiseChangeEvent();
            }
        }

        internal List<ISourceShape> allowedShapes;
        public List<ISourceShape> AllowedShapes
        {
            get => allowedShapes;
            internal set
            {
                allowedShapes = value;
                RaisePropertyChanged(nameof(AllowedShapes));
            }
        }

        internal List<IMeasurementControl> allowedMeasurementControl;
        public List<IMeasurementControl> AllowedMeasurementControl
        {
            get => allowedMeasurementControl;
            internal set
            {
                allowedMeasurementControl = value;
                RaisePropertyChanged(nameof(AllowedMeasurementControl));
            }
        }

        /// <summary>
        /// Reads and writes through Delay, which must be set first. An unchanged value is ignored.
        /// </summary>
        public string DelayValue
        {
            get => this.Delay.Value;
            set
            {
                if (DelayValue != value)
                {
                    this.Delay.Value = value;
                    RaisePropertyChanged(nameof(DelayValue));
                }
            }
        }

        /// <summary>
        /// Wraps SlewRate.Value the same way DelayValue wraps Delay.
        /// </summary>
        public string SlewRateValue
        {
            get => this.SlewRate.Value;
            set
            {
                if (SlewRateValue != value)
                {
                    this.SlewRate.Value = value;
                    RaisePropertyChanged(nameof(SlewRateValue));
                }
            }
        }

        public double SlewRateMin => this.SlewRate.Min;

        public double SlewRateMax => this.SlewRate.Max;

        #endregion

        #region Methods

        /// <summary>
        /// Inside BeginInit/EndInit, applies the settings to the base and then to the shape, delay,
        /// slew rate and every allowed shape, appending each returned command in that order.
        /// AllowedShapes must not be null.
        /// </summary>
        public override string SetInstrument(GenericInstrument settings)
        {
            BeginInit();
            string command = base.SetInstrument(settings);
            if (this.Shape != null)
                command += this.Shape.SetInstrument(settings);
            if (this.Delay != null)
                command += this.Delay.SetInstrument(settings);
            if (this.SlewRate != null)
                command += this.SlewRate.SetInstrument(settings);
            foreach (ISourceShape allowedShape in AllowedShapes)
                command += allowedShape.SetInstrument(settings);
            EndInit();
            return command;
        }

        public override bool Changed()
        {
            // A mode reports a change when something was edited or when it has not been saved yet.
            return HasChanged || New;
        }

        public override void SetShape(ISourceShape shape)
        {
            this.Shape = shape;
        }

        public IMeasurementControl FindMeasurementControl(IMeasurementControl value)
        {
            // Matches on exact runtime type; a null value throws at GetType.
            Type valueType = value.GetType();
            foreach (IMeasurementControl control in AllowedMeasurementControl)
            {
                if (control.GetType() == valueType)
                    return control;
            }
            return null;
        }

        #endregion
    }
}

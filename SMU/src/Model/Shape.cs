using System;
using Instrument;

namespace SMU.Model
{
    /// <summary>
    /// Base for source output patterns; each shape keeps a measurement count whose change notices
    /// are re-raised as the shape's own.
    /// </summary>
    public abstract class Shape : ModelBase
    {
        #region Private Variables

        private MeasurementCount measCount;

        #endregion

        /// <summary>
        /// Shape constructor
        /// </summary>
        /// <param name="measCount">Measuremnt count</param>
        /// <param name="modeType">Measurement mode type</param>
        public Shape(MeasurementCount measCount, CHNL_MODE modeType)
        {
            // The mode is stored before MeasCount is set, so the mode is ready before any relayed
            // notice.
            this.modeType = modeType;
            MeasCount = measCount;
            // MeasCount's ModelChanged feeds ChildPropertyChanged; its PropertyChanged is hooked
            // separately in the setter.
            MeasCount.ModelChanged += new EventHandler(ChildPropertyChanged);
        }

        void MeasCount_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Value":
                    RaisePropertyChanged("Value");
                    return;
                case "ValidationRequired":
                    // Validation notices are relayed only when not initialising, so building or
                    // sending settings does not set off validation.
                    RaisePropertyChanged("ValidationRequired", !initialise, !initialise);
                    return;
                case "HasChanged":
                    RaisePropertyChanged("HasChanged");
                    return;
            }
        }


        /// <summary>
        /// SMU mode type
        /// </summary>
        internal CHNL_MODE modeType;
        public CHNL_MODE ModeType
        {
            get { return modeType; }
        }

        /// <summary>
        /// Each shape picks which level's text sets the power limit.
        /// </summary>
        public abstract string PowerLimitValue { get; }

        /// <summary>
        /// Always returns a min value count for a source shape is always 0
        /// </summary>
        public override double Min { get { return 0; } }

        /// <summary>
        /// Always returns a max value count for a source shape is always 0
        /// </summary>
        public override double Max { get { return 0; } }


        /// <summary>
        /// The measurement count 
        /// </summary>
        public MeasurementCount MeasCount
        {
            get { return measCount; }
            set
            {
                // The old count is unhooked first so a replaced count no longer reaches this
                // shape.
                if (measCount != null)
                    measCount.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(MeasCount_PropertyChanged);

                measCount = value;
                // A null count throws here, so a count is always required.
                measCount.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(MeasCount_PropertyChanged);
                RaisePropertyChanged("MeasCount");
            }
        }

        public virtual string SetInstrument(GenericInstrument settings) { return ""; }

        /// <summary>
        /// Has any sub property changed returns true if it has
        /// </summary>
        /// <returns>bool</returns>
        public override bool Changed()
        {
            // A shape counts as changed if edited since the last reset or still new.
            return HasChanged || New;
        }
        /// <summary>
        /// Returns the name of the measurement
        /// </summary>
        /// <returns>The name of the measurement as a string</returns>
        public string Name { get { return this.ToString(); } }

        /// <summary>
        /// Lets callers ask for validation; held back while initialising.
        /// </summary>
        public void RaiseValidationRequired() { RaisePropertyChanged("ValidationRequired", !initialise, !initialise); }
    }
}

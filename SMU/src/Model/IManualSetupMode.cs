namespace SMU.Model
{ 
    using System;
    using System.ComponentModel;
    using System.Collections.ObjectModel;
    using Instrument;

    public interface IManualSetupMode
    {
        event PropertyChangedEventHandler PropertyChanged;
        event EventHandler VoltageRangeChanged;
        event EventHandler CurrentRangeChanged;

        /// <summary>
        /// Static members of the interface, reached through the interface name and not through an
        /// instance.
        /// </summary>
        public static string Info { get { return "Info"; } }
        public static string Name { get { return "Manual Setup Mode"; } }
        /// <summary>
        /// Get the LongName of the Mode type
        /// </summary>
        string LongName { get; }
        /// <summary>
        /// The Description of this Set-Up
        /// </summary>
        string Description { get; set; }
        /// <summary>
        /// Has the object been changed?
        /// </summary>
        bool HasChanged { get; }
        /// <summary>
        /// Get the enumerated type of the CHNL_MODE model
        /// </summary>
        CHNL_MODE Mode { get; }
        /// <summary>
        /// A reference to the hardware settings this set-up inherits from
        /// </summary>
        GenericInstrument Settings { get; }
        /// <summary>
        /// A basic flag indicator
        /// </summary>
        bool ValidationRequired { get; set; }

        #region Terminals
        /// <summary>
        /// The output and sense connections
        /// </summary>
        ITerminals Terminals { get; set; }
        /// <summary>
        /// A list of allowed output and sense connections
        /// </summary>
        public ObservableCollection<ITerminals> AllowedTerminals { get; }
        #endregion

        /// <summary>
        /// Access to the known inputs/outputs and tick trigger rounting
        /// </summary>
        Sequence.DIOConfig DIOConfig { get; set; }
        #region OffMode
        /// <summary>
        /// The Off condition of the model
        /// </summary>
        IOffState OffState { get; set; }
        /// <summary>
        /// A list of available Off state modes
        /// </summary>
        public ObservableCollection<IOffState> AllowedOffStates { get; }
        #endregion

        /// <summary>
        /// Add/Update the source format information
        /// </summary>
        /// <param name="shape"></param>
        void SetShape(ISourceShape shape);

        #region Math
        /// <summary>
        /// Access to the math model
        /// </summary>
        IMath Math { get; set; }
        #endregion

        #region Sense
        /// <summary>
        /// The highest priority, or the primary measurement type, a channel will be configured to measure with
        /// </summary>
        MeasurementType PrimaryMeasurement { get; set; }
        /// <summary>
        /// A list of all measurements available to a channel
        /// </summary>
        public ObservableCollection<MeasurementType> AllowedMeasurementTypes { get; }
        #endregion

        /// <summary>
        /// Sorting defintion which defines the measurement binning per sweep point
        /// </summary>
        ISorting Sorting { get; set; }
        /// <summary>
        /// The maximum allowable voltage this model supports
        /// </summary>
        VoltageRange VoltageRange { get; }
        /// <summary>
        /// The maximum allowable current this model supports
        /// </summary>
        CurrentRange CurrentRange { get; }
        /// <summary>
        /// The total number of list points the model will go through if that Mode is used
        /// </summary>
        int TotalListPoints { get; }

        /// <summary>
        /// Record that the model has been changed
        /// </summary>
        void SetHasChanged();
        /// <summary>
        /// Get the Working name of the Mode type
        /// </summary>
        string GetName();
        /// <summary>
        /// Get the LongName of the Mode type
        /// </summary>
        string GetLongName();
        /// <summary>
        /// Has this object been changed
        /// </summary>
        /// <returns></returns>
        bool Changed();
        /// <summary>
        /// Reset the HasChanged notifier
        /// </summary>
        void ResetHasChanged();
        /// <summary>
        /// Make an independent copy of this object for undo and redo uses
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        IManualSetupMode Duplicate(bool sequence, GenericInstrument settings);
        /// <summary>
        /// Update the settings reference for linked objects
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        string SetInstrument(GenericInstrument settings);
        /// <summary>
        /// Get the sorting object defined by sortingType
        /// </summary>
        /// <param name="sortingType"></param>
        /// <returns></returns>
        ISorting FindSorting(Type sortingType);
        /// <summary>
        /// Get the save file output (primarily for testing-purposes)
        /// </summary>
        /// <returns></returns>
        MODEL_FLAG GetFileModel();
    }
}
